/*
 * Represents a stored host group: the settings from HostGroupAttributes plus an ID, a password
 * hash string, a creation time, counts of referencing hosts and host group permissions, and a
 * state. Equals checks the inherited settings through base.Equals before these fields. GetHashCode
 * XORs the base hash with each field, using 0 for a null hash string.
 */
using System;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostGroupManagement
{
    [DataContract]
    public class HostGroup : HostGroupAttributes
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string HostPasswordHash { get; set; }

        [DataMember]
        public DateTime CreationTime { get; set; }

        [DataMember]
        public int ReferencedHosts { get; set; }

        [DataMember]
        public int ReferencedHostGroupPermissions { get; set; }
        
        [DataMember]
        public HostGroupState HostGroupState { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            HostGroup hostGroup = obj as HostGroup;
            if (hostGroup == null)
            {
                return false;
            }

            // base.Equals also compares the HostPassword value and both lists, so two groups that
            // differ only in their content server IDs are unequal.
            if (!base.Equals(hostGroup) ||
                hostGroup.ID != this.ID ||
                String.Compare(hostGroup.HostPasswordHash, this.HostPasswordHash) != 0 ||
                hostGroup.CreationTime != this.CreationTime ||
                hostGroup.ReferencedHosts != this.ReferencedHosts ||
                hostGroup.ReferencedHostGroupPermissions != this.ReferencedHostGroupPermissions ||
                hostGroup.HostGroupState != this.HostGroupState)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^
                this.ID.GetHashCode() ^
                (this.HostPasswordHash != null ? this.HostPasswordHash.GetHashCode() : 0) ^
                this.CreationTime.GetHashCode() ^
                this.ReferencedHosts.GetHashCode() ^
                this.ReferencedHostGroupPermissions.GetHashCode() ^
                this.HostGroupState.GetHashCode();
        }

    }
}
