using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.Permission
{
    /// <summary>
    /// Filter für das Permission Profile
    /// </summary>
    [DataContract]
    public class PermissionProfileFilter : AbstractFilter
    {
        /// <summary>
        /// Hostgruppen-ID für die jeweils zugeordnete Hostgruppe
        /// </summary>
        [DataMember]
        public int? HostGroupID
        {
            get; set;
        }

        /// <summary>
        /// <see cref="AbstractFilter.Clear"/>
        /// </summary>
        public override void Clear()
        {
            // Only HostGroupID is reset; afterwards CheckIsValid returns false.
            HostGroupID = null;
        }

        /// <summary>
        /// <see cref="AbstractFilter.Equals(object)"/>
        /// </summary>
        /// <param name="obj">Die zugehörige Instanz</param>
        /// <returns>true, falls identisch zur gegebenen Instanz, false sonst</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var other = obj as PermissionProfileFilter;

            if (other == null)
                return false;

            // Nullable comparison, so two filters with no host group compare equal.
            return other.HostGroupID == HostGroupID;
        }

        /// <summary>
        /// <see cref="AbstractFilter.GetHashCode"/>
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // Hash of a null Nullable<int> is 0, consistent with Equals treating two nulls as
            // equal.
            return HostGroupID.GetHashCode();
        }

        /// <summary>
        /// <see cref="AbstractFilter.CheckIsValid"/>
        /// </summary>
        /// <returns>true, wenn Hostgruppen-ID assoziiert ist</returns>
        protected override bool CheckIsValid()
        {
            // The filter is only usable when a host group is set; any value, including zero or
            // negative, passes.
            return HostGroupID.HasValue;
        }
    }
}
