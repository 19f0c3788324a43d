/*
 * Holds a revision number with its date; it has no relations.
 */
namespace Velvenor.NetCim6.Entities
{
    using System;
    
    public partial class Revision
    {
        public int ID { get; set; }
        public System.DateTime Date { get; set; }
        public int RevisionNumber { get; set; }
    }
}
