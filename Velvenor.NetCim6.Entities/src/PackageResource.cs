/*
 * Describes one resource of a package by path and integer type, with an optional size and
 * modification time.
 */
namespace Velvenor.NetCim6.Entities
{
    using System;
    
    public partial class PackageResource
    {
        public int ID { get; set; }
        public string PackageID { get; set; }
        public string Path { get; set; }
        public int Type { get; set; }
        public Nullable<long> Size { get; set; }
        public Nullable<System.DateTime> ModifiedTime { get; set; }
    
        public virtual Package Package { get; set; }
    }
}
