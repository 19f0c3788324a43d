/*
 * Carries optional search criteria for hosts, where a null property or an empty ID list means that
 * criterion is unused. Clear resets all ten criteria to null. CheckIsValid, which overrides the
 * AbstractFilter member, reports whether at least one criterion is set. Equals and GetHashCode
 * compare all ten criteria by value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostManagement
{
    [DataContract]
    public class HostFilter : AbstractFilter
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string MacAddress { get; set; }

        /// <summary>
        /// The BIOS GUID is kept as text here, so the filter carries any string rather than a
        /// parsed GUID.
        /// </summary>
        [DataMember]
        public string BiosGuid { get; set; }

        [DataMember]
        public List<int> HostGroupIDs { get; set; }

        [DataMember]
        public string HostGroupName { get; set; }

        [DataMember]
        public List<int> HardwareTypeIDs { get; set; }

        [DataMember]
        public List<int> IDs { get; set; }

        [DataMember]
        public string HardwareTypeName { get; set; }

        /// <summary>
        /// Nullable so that null, unlike false, marks the criterion as unset, which CheckIsValid
        /// relies on.
        /// </summary>
        [DataMember]
        public bool? ConfigChanged { get; set; }

        [DataMember]
        public HostState? State { get; set; }

        /// <summary>
        /// After this call CheckIsValid returns false.
        /// </summary>
        public override void Clear()
        {
            Name = null;
            IDs = null;
            MacAddress = null;
            BiosGuid = null;
            HostGroupIDs = null;
            HostGroupName = null;
            HardwareTypeIDs = null;
            HardwareTypeName = null;
            ConfigChanged = null;
            State = null;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            HostFilter param = obj as HostFilter;

            if (param == null)
                return false;

            // Strings compare with the two-argument string.Compare, which is culture-sensitive and
            // treats two nulls as equal. Lists must match element by element in order, and an
            // empty list does not equal a null one. The nullable flag and state use lifted ==, so
            // null equals only null.
            if (string.Compare(param.Name, Name) == 0
                && ((param.IDs != null && IDs != null && param.IDs.SequenceEqual(IDs)) || (param.IDs == null && IDs == null))
                && string.Compare(param.MacAddress, MacAddress) == 0
                && string.Compare(param.BiosGuid, BiosGuid) == 0
                && ((param.HostGroupIDs != null && HostGroupIDs != null && param.HostGroupIDs.SequenceEqual(HostGroupIDs)) || (param.HostGroupIDs == null && HostGroupIDs == null))
                && string.Compare(param.HostGroupName, HostGroupName) == 0
                && ((param.HardwareTypeIDs != null && HardwareTypeIDs != null && param.HardwareTypeIDs.SequenceEqual(HardwareTypeIDs)) || (param.HardwareTypeIDs == null && HardwareTypeIDs == null))
                && string.Compare(param.HardwareTypeName, HardwareTypeName) == 0
                && param.ConfigChanged == ConfigChanged
                && param.State == State)
                return true;
            else
                return false;
        }

        public override int GetHashCode()
        {
            // A null nullable value hashes to 0, as do the null strings here.
            int code =
              (Name != null ? Name.GetHashCode() : 0)
              ^ (MacAddress != null ? MacAddress.GetHashCode() : 0)
              ^ (BiosGuid != null ? BiosGuid.GetHashCode() : 0)
              ^ (HostGroupName != null ? HostGroupName.GetHashCode() : 0)
              ^ (HardwareTypeName != null ? HardwareTypeName.GetHashCode() : 0)
              ^ ConfigChanged.GetHashCode()
              ^ State.GetHashCode();

            // All three ID lists fold into the same code by XOR, which ignores order; that stays
            // consistent with Equals, since lists that are equal in order hold the same elements.
            if (HostGroupIDs != null)
            {
                foreach (int i in HostGroupIDs)
                {
                    code ^= i.GetHashCode();
                }
            }

            if (HardwareTypeIDs != null)
            {
                foreach (int i in HardwareTypeIDs)
                {
                    code ^= i.GetHashCode();
                }
            }

            if (IDs != null)
            {
                foreach (int i in IDs)
                {
                    code ^= i.GetHashCode();
                }
            }

            return code;
        }

        protected override bool CheckIsValid()
        {
            // An empty ID list counts as unset while an empty string counts as set: a filter whose
            // only value is HostGroupIDs = [] returns false, but Name = "" returns true.
            if (Name != null
                || (IDs != null && IDs.Any())
                || MacAddress != null
                || BiosGuid != null
                || (HostGroupIDs != null && HostGroupIDs.Any())
                || HostGroupName != null
                || (HardwareTypeIDs != null && HardwareTypeIDs.Any())
                || HardwareTypeName != null
                || ConfigChanged != null
                || State != null)
                return true;
            else
                return false;
        }
    }
}
