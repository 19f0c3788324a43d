/*
 * Stores the value one host holds for one variable. It is kept separate from the Variable's own
 * Value field.
 */
namespace Velvenor.NetCim6.Entities
{
    using System;
    
    public partial class VariableValue
    {
        public int ID { get; set; }
        public int HostID { get; set; }
        public int VariableID { get; set; }
        public string Value { get; set; }
        public System.DateTime CreationTime { get; set; }
    
        public virtual Host Host { get; set; }
        public virtual Variable Variable { get; set; }
    }
}
