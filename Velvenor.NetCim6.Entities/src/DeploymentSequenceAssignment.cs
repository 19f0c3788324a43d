/*
 * Assigns a deployment sequence to a host group, with BootOrder among the group's sequences, a
 * host name prefix and suffix, and data partition settings.
 */
namespace Velvenor.NetCim6.Entities
{
    using System;
    
    public partial class DeploymentSequenceAssignment
    {
        public int ID { get; set; }
        public int HostGroupID { get; set; }
        public int DeploymentSequenceID { get; set; }
        public int BootOrder { get; set; }
        public bool AutoRecoveryEnabled { get; set; }
        public string HostNamePrefix { get; set; }
        public string HostNameSuffix { get; set; }
        public string DataPartitionDriveLetter { get; set; }
        /// <summary>
        /// Nullable, so an assignment may carry no data partition size.
        /// </summary>
        public Nullable<int> DataPartitionSize { get; set; }
    
        public virtual DeploymentSequence DeploymentSequence { get; set; }
        public virtual HostGroup HostGroup { get; set; }
    }
}
