/*
 * Represents a stored driver collection. It combines the hardware type, OS version and
 * architecture from DriverCollectionAttributes with an ID, name, package, creation time, hardware
 * type name and package distribution state. Equals compares the inherited fields through
 * base.Equals and then each field here. GetHashCode XORs the base hash with each field's hash,
 * using 0 for null references.
 */
using System;
using System.Runtime.Serialization;
using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.Common.DriverCollectionManagement
{
    [DataContract]
    public class DriverCollection : DriverCollectionAttributes
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Package Package { get; set; }

        [DataMember]
        public DateTime CreationTime { get; set; }

        [DataMember]
        public string HardwareTypeName { get; set; }

        [DataMember]
        public PackageDistributionSummaryState PackageDistributionState { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            DriverCollection driverCollection = obj as DriverCollection;
            if (driverCollection == null)
            {
                return false;
            }

            // For Package, two nulls pass and a null only on the other side fails. Otherwise the
            // other side's Package.Equals decides against this one's Package.
            if (!base.Equals(driverCollection) ||
                driverCollection.ID != this.ID ||
                String.Compare(driverCollection.Name, this.Name) != 0 ||
                driverCollection.Package == null && this.Package != null ||
                driverCollection.Package != null && !driverCollection.Package.Equals(this.Package) ||
                driverCollection.CreationTime != this.CreationTime ||
                String.Compare(driverCollection.HardwareTypeName, this.HardwareTypeName) != 0 ||
                driverCollection.PackageDistributionState != this.PackageDistributionState)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^
                this.ID.GetHashCode() ^
                (this.Name != null ? this.Name.GetHashCode() : 0) ^
                (this.Package != null ? this.Package.GetHashCode() : 0) ^
                this.CreationTime.GetHashCode() ^
                (this.HardwareTypeName != null ? this.HardwareTypeName.GetHashCode() : 0) ^
                this.PackageDistributionState.GetHashCode();
        }

    }
}
