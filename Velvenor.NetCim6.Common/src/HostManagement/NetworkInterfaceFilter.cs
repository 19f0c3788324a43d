/*
 * Holds optional search criteria for network interfaces by name, description and host IDs. Clear
 * resets all three to null, and CheckIsValid reports whether any of them is set. Equals and
 * GetHashCode compare them by value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostManagement
{
    [DataContract]
    public class NetworkInterfaceFilter : AbstractFilter
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public List<int> HostIDs { get; set; }

        /// <summary>
        /// After this call CheckIsValid returns false.
        /// </summary>
        public override void Clear()
        {
            Name = null;
            Description = null;
            HostIDs = null;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            NetworkInterfaceFilter param = obj as NetworkInterfaceFilter;

            if (param == null)
                return false;

            // Strings compare culture-sensitively, with two nulls equal. Host ID lists must match
            // in order, and an empty list does not equal a null one.
            if (string.Compare(param.Name, Name) == 0
                && string.Compare(param.Description, Description) == 0
                && ((param.HostIDs != null && HostIDs != null && param.HostIDs.SequenceEqual(HostIDs))
                   || (param.HostIDs == null && HostIDs == null)))
                return true;

            else
                return false;
        }

        public override int GetHashCode()
        {
            int code =
              (Name != null ? Name.GetHashCode() : 0)
              ^ (Description != null ? Description.GetHashCode() : 0);

            if (HostIDs != null)
            {
                foreach (int i in HostIDs)
                {
                    code ^= i.GetHashCode();
                }
            }

            return code;
        }

        protected override bool CheckIsValid()
        {
            // An empty HostIDs list counts as unset, but an empty Name string counts as set, so
            // Name = "" alone yields true.
            if (Name != null
                || Description != null
                || (HostIDs != null && HostIDs.Any()))
                return true;
            else
                return false;
        }
    }
}
