/*
 * Describes one host, identified by BiosGuid, which belongs to one host group and one hardware
 * type. It owns its jobs, variable values and network interfaces.
 */
namespace Velvenor.NetCim6.Entities
{
    using System;
    using System.Collections.Generic;
    
    public partial class Host
    {
        public Host()
        {
            // The collections start empty, so a new host can take jobs, values and interfaces at
            // once.
            this.HostJob = new HashSet<HostJob>();
            this.VariableValue = new HashSet<VariableValue>();
            this.NetworkInterface = new HashSet<NetworkInterface>();
        }
    
        public int ID { get; set; }
        public int HostGroupID { get; set; }
        public int HardwareTypeID { get; set; }
        public string Name { get; set; }
        public System.Guid BiosGuid { get; set; }
        /// <summary>
        /// The SQL update in StoredProcedureExtension sets this to 1 for every host matched by a
        /// config-changed procedure's condition.
        /// </summary>
        public bool ConfigChanged { get; set; }
        public System.DateTime CreationTime { get; set; }
        public int State { get; set; }
    
        public virtual HardwareType HardwareType { get; set; }
        public virtual HostGroup HostGroup { get; set; }
        public virtual ICollection<HostJob> HostJob { get; set; }
        public virtual ICollection<VariableValue> VariableValue { get; set; }
        public virtual ICollection<NetworkInterface> NetworkInterface { get; set; }
    }
}
