/*
 * Describes a named hardware type, referenced by hosts and by driver collections through their
 * HardwareTypeID.
 */
namespace Velvenor.NetCim6.Entities
{
    using System;
    using System.Collections.Generic;
    
    public partial class HardwareType
    {
        public HardwareType()
        {
            // Both collections start empty, so the type can be filled before it is saved.
            this.Host = new HashSet<Host>();
            this.DriverCollection = new HashSet<DriverCollection>();
        }
    
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public System.DateTime CreationTime { get; set; }
    
        public virtual ICollection<Host> Host { get; set; }
        public virtual ICollection<DriverCollection> DriverCollection { get; set; }
    }
}
