/*
 * Describes a search over driver collections in which each property is an optional criterion, left
 * null when not used. Clear resets all six criteria, and CheckIsValid requires at least one to be
 * set. Equals and GetHashCode treat two filters with the same criteria as the same.
 */
using System;
using System.Runtime.Serialization;
using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.Common.DriverCollectionManagement
{
    [DataContract]
    public class DriverCollectionFilter : AbstractFilter
    {
        [DataMember]
        public int? ID { get; set; }

        [DataMember]
        public OSArchitecture? OSArchitecture { get; set; }

        [DataMember]
        public OSVersion? OSVersion { get; set; }

        [DataMember]
        public int? HardwareTypeID { get; set; }

        [DataMember]
        public string HardwareTypeName { get; set; }

        [DataMember]
        public PackageDistributionSummaryState? PackageDistributionState { get; set; }

        public override void Clear()
        {
            this.ID = null;
            this.OSArchitecture = null;
            this.OSVersion = null;
            this.HardwareTypeID = null;
            this.HardwareTypeName = null;
            this.PackageDistributionState = null;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            DriverCollectionFilter driverCollectionFilter = obj as DriverCollectionFilter;
            if (driverCollectionFilter == null)
            {
                return false;
            }

            // Nullable enum and int comparisons are lifted: null equals null, and null differs
            // from any set value. String.Compare also treats two null names as equal.
            if (driverCollectionFilter.ID != this.ID ||
                driverCollectionFilter.OSArchitecture != this.OSArchitecture ||
                driverCollectionFilter.OSVersion != this.OSVersion ||
                driverCollectionFilter.HardwareTypeID != this.HardwareTypeID ||
                String.Compare(driverCollectionFilter.HardwareTypeName, this.HardwareTypeName) != 0 ||
                driverCollectionFilter.PackageDistributionState != this.PackageDistributionState)
            {
                return false;
            }


            return true;
        }

        public override int GetHashCode()
        {
            // Each empty nullable hashes to 0, and a null HardwareTypeName adds 0 too. So a filter
            // with no criteria hashes to 0.
            return this.ID.GetHashCode() ^
                this.OSArchitecture.GetHashCode() ^
                this.OSVersion.GetHashCode() ^
                this.HardwareTypeID.GetHashCode() ^
                (this.HardwareTypeName != null ? this.HardwareTypeName.GetHashCode() : 0) ^
                this.PackageDistributionState.GetHashCode();
        }

        protected override bool CheckIsValid()
        {
            // Returns false when every criterion is null. Any single set criterion, including
            // PackageDistributionState alone, makes the filter valid.
            return (this.ID != null ||
                this.OSArchitecture != null ||
                this.OSVersion != null ||
                this.HardwareTypeID != null ||
                this.HardwareTypeName != null ||
                this.PackageDistributionState != null);
        }
    }
}
