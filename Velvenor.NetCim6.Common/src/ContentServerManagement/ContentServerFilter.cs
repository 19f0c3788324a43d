/*
 * Holds optional criteria for content server queries: a host group, an internal name and a
 * distribution state, each null when unused. Clear resets all three, after which CheckIsValid
 * reports the filter invalid.
 */
using System.Runtime.Serialization;
using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.Common.ContentServerManagement
{
    [DataContract]
    public class ContentServerFilter : AbstractFilter
    {

        [DataMember]
        public int? HostGroupID { get; set; }


        [DataMember]
        public string InternalName { get; set; }


        [DataMember]
        public PackageDistributionSummaryState? PackageDistributionState { get; set; }


        #region AbstractFilter-Implementation

        //
        // Clear
        //
        public override void Clear()
        {
            HostGroupID = null;
            InternalName = null;
            PackageDistributionState = null;
        }

        //
        // Equals
        //
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            ContentServerFilter otherFilter = obj as ContentServerFilter;
            if (otherFilter == null)
            {
                return false;
            }
            // Nullable == is true when both sides are null or both hold equal values, so two fresh
            // filters compare equal.
            return otherFilter.HostGroupID == HostGroupID &&
                   string.Compare(otherFilter.InternalName, InternalName) == 0 &&
                   otherFilter.PackageDistributionState == PackageDistributionState;
        }

        // GetHashCode()
        public override int GetHashCode()
        {
            // Unset nullable fields and a null name each hash to 0, so a cleared filter hashes to
            // 0.
            return HostGroupID.GetHashCode() ^ 
                   (InternalName != null ? InternalName.GetHashCode() : 0) ^
                   PackageDistributionState.GetHashCode();
        }

        //
        // CheckIsValid
        //
        protected override bool CheckIsValid()
        {
            // At least one criterion must be set. An empty InternalName still counts as set,
            // because only null is tested.
            return HostGroupID != null || 
                   InternalName != null ||
                   PackageDistributionState != null;
        }

        #endregion
    }
}
