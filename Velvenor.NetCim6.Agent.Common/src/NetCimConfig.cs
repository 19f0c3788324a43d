/*
 * A data contract that carries the machine's sequence, virtual OS, host group and data partition
 * values from the agent's local service to the tray app, where every property is a serialized
 * DataMember.
 */
using System;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Agent.Common
{
    /// <summary>
    /// The values the OS deployment wrote for this machine (HKLM\SOFTWARE\Velvenor\netCIM\Config).
    /// </summary>
    [DataContract]
    public class NetCimConfig
    {
        [DataMember]
        public int SequenceID { get; set; }

        [DataMember]
        public string SequenceName { get; set; }

        [DataMember]
        public bool SequenceCompleted { get; set; }

        [DataMember]
        public string VirtualOSName { get; set; }

        [DataMember]
        public int VirtualOSVersion { get; set; }

        [DataMember]
        public DateTime VirtualOSVersionLastModified { get; set; }

        [DataMember]
        public bool VirtualOSBoot { get; set; }

        [DataMember]
        public string HostGroupName { get; set; }

        /// <summary>
        /// Nullable, so the contract can carry a config without a drive letter.
        /// </summary>
        [DataMember]
        public char? DataPartitionDriveLetter { get; set; }

        [DataMember]
        public string DataPartitionPath { get; set; }

        [DataMember]
        public string DataPartitionVolumePath { get; set; }

        [DataMember]
        public bool LocalRapidRecoveryEnabled { get; set; }
    }
}
