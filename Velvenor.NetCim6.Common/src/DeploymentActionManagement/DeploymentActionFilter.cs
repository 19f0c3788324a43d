/*
 * Holds optional criteria for deployment action queries: an ID, a name, a deployment sequence ID
 * and a distribution state, each null when unused. Clear nulls all four, and Equals and
 * GetHashCode use all four. CheckIsValid requires at least one of them to be set.
 */
using System.Runtime.Serialization;

using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.Common.DeploymentActionManagement
{
    [DataContract]
    public class DeploymentActionFilter : AbstractFilter
    {

        [DataMember]
        public int? ID { get; set; }


        [DataMember]
        public string Name { get; set; }


        [DataMember]
        public int? DeploymentSequenceID { get; set; }


        [DataMember]
        public PackageDistributionSummaryState? PackageDistributionState { get; set; }


        #region AbstractFilter-Implementation

        //
        // Clear
        //
        public override void Clear()
        {
            ID = null;
            Name = null;
            DeploymentSequenceID = null;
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
            DeploymentActionFilter otherFilter = obj as DeploymentActionFilter;
            if (otherFilter == null)
            {
                return false;
            }
            // Nullable == makes unset fields match each other. Name uses string.Compare, where
            // null equals null but null differs from an empty string.
            return otherFilter.ID == ID &&
                   string.Compare(otherFilter.Name, Name) == 0 && 
                   otherFilter.DeploymentSequenceID == DeploymentSequenceID &&
                   otherFilter.PackageDistributionState == PackageDistributionState;
        }

        // GetHashCode()
        public override int GetHashCode()
        {
            // A filter with only ID 4 set hashes to 4, because the null fields give 0 and an int
            // hashes to itself.
            return ID.GetHashCode() ^
                   (Name != null ? Name.GetHashCode() : 0) ^
                   DeploymentSequenceID.GetHashCode() ^
                   PackageDistributionState.GetHashCode();
        }

        //
        // CheckIsValid
        //
        protected override bool CheckIsValid()
        {
            // An empty filter returns false. An empty Name string still passes, because only null
            // is tested.
            return ID != null ||
                   Name != null ||
                   DeploymentSequenceID != null ||
                   PackageDistributionState != null;
        }

        #endregion

    }

}
