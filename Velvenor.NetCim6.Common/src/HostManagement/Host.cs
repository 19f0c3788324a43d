/*
 * Extends HostAttributes with an ID, a config-changed flag, a creation time, a job reference
 * count, a state, and group and hardware type names, all carried over a data contract. Equals
 * first defers to the base class comparison, then checks each field added here and stops at the
 * first difference. GetHashCode XORs the base hash with a hash of each added field.
 */
using System;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostManagement
{
    /// <summary>
    /// Represents a domain object consisting of HostAttributes and some additional
    /// read-only properties.
    /// </summary>
    [DataContract]
    public class Host : HostAttributes
    {
        [DataMember]
        public int ID
        {
            get;
            set;
        }

        [DataMember]
        public bool ConfigChanged
        {
            get;
            set;
        }

        [DataMember]
        public DateTime CreationTime
        {
            get;
            set;
        }

        [DataMember]
        public int ReferencedHostJobs
        {
            get;
            set;
        }

        [DataMember]
        public HostState HostState
        {
            get;
            set;
        }

        [DataMember]
        public String HostGroupName
        {
            get;
            set;
        }

        [DataMember]
        public String HardwareTypeName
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

            Host dataObj = obj as Host;
            if (dataObj == null)
            {
                return false;
            }

            // The base HostAttributes comparison runs first. Any difference there, in ID or in
            // ConfigChanged, ends the check before the remaining fields are read.
            if (!base.Equals(dataObj) ||
                dataObj.ID != this.ID ||
                dataObj.ConfigChanged != this.ConfigChanged)
            {
                return false;
            }

            // String.Compare uses culture-sensitive rules and treats two nulls as equal and a null
            // as less than any string. So names match when both are null, and never when only one
            // side is null.
            if (!dataObj.CreationTime.Equals(this.CreationTime) ||
                 dataObj.ReferencedHostJobs != this.ReferencedHostJobs ||
                 dataObj.HostState != this.HostState ||
                 String.Compare(dataObj.HostGroupName, this.HostGroupName) != 0 ||
                 String.Compare(dataObj.HardwareTypeName, this.HardwareTypeName) != 0)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // A null name contributes 0 to the XOR. A host with both names null therefore hashes
            // from the base hash and its value fields alone.
            return base.GetHashCode() ^ ID.GetHashCode() ^ ConfigChanged.GetHashCode() ^
                CreationTime.GetHashCode() ^ ReferencedHostJobs.GetHashCode() ^ HostState.GetHashCode() ^
                (HostGroupName == null ? 0 : HostGroupName.GetHashCode()) ^
                (HardwareTypeName == null ? 0 : HardwareTypeName.GetHashCode());
        }   
    }
}
