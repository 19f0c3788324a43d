/*
 * Describes a host group that holds hosts, content server and deployment sequence assignments,
 * permissions and broadcast addresses. It also carries a native boot flag, a boot menu timeout and
 * a host password.
 */
namespace Velvenor.NetCim6.Entities
{
    using System;
    using System.Collections.Generic;
    
    public partial class HostGroup
    {
        public HostGroup()
        {
            // All five collections start empty, so a new group can be filled before it is saved.
            this.ContentServerAssignment = new HashSet<ContentServerAssignment>();
            this.DeploymentSequenceAssignment = new HashSet<DeploymentSequenceAssignment>();
            this.Host = new HashSet<Host>();
            this.HostGroupPermission = new HashSet<HostGroupPermission>();
            this.HostGroupBroadcastAddress = new HashSet<HostGroupBroadcastAddress>();
        }
    
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool NativeBootEnabled { get; set; }
        public int BootMenuTimeout { get; set; }
        public string HostPassword { get; set; }
        public System.DateTime CreationTime { get; set; }
        public int State { get; set; }
    
        /// <summary>
        /// PriorityOrder on ContentServerAssignment and BootOrder on DeploymentSequenceAssignment
        /// order the entries of these two collections.
        /// </summary>
        public virtual ICollection<ContentServerAssignment> ContentServerAssignment { get; set; }
        public virtual ICollection<DeploymentSequenceAssignment> DeploymentSequenceAssignment { get; set; }
        public virtual ICollection<Host> Host { get; set; }
        public virtual ICollection<HostGroupPermission> HostGroupPermission { get; set; }
        public virtual ICollection<HostGroupBroadcastAddress> HostGroupBroadcastAddress { get; set; }
    }
}
