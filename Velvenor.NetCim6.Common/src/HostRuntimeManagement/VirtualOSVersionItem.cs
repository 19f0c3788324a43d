/*
 * Describes one version of a virtual OS: its number, its last modification time, and whether it is
 * the target version. Value equality covers all three.
 */
using System;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostRuntimeManagement
{
    /// <summary>
    /// The configuration of a virtual OS version.
    /// </summary>
    [Serializable]
    [DataContract]
    public class VirtualOSVersionItem
    {
        [DataMember]
        public Int32 Version
        {
            get;
            set;
        }

        [DataMember]
        public DateTime ModificationTime
        {
            get;
            set;
        }

        [DataMember]
        public Boolean IsTargetVersion
        {
            get;
            set;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            VirtualOSVersionItem dataObj = obj as VirtualOSVersionItem;
            if (dataObj == null)
            {
                return false;
            }

            // DateTime == compares ticks only and ignores Kind, so a UTC value and a local value
            // with the same ticks are equal.
            return dataObj.Version == this.Version && dataObj.ModificationTime == this.ModificationTime &&
                dataObj.IsTargetVersion == this.IsTargetVersion;
        }

        public override int GetHashCode()
        {
            // XOR of the three field hashes. DateTime's hash is also built from ticks alone, so it
            // agrees with the == used in Equals.
            return Version.GetHashCode() ^ ModificationTime.GetHashCode() ^ IsTargetVersion.GetHashCode();
        }   
    }
}
