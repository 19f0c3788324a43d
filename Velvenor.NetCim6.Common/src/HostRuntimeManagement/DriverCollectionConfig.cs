/*
 * Wraps the package reference of the driver collection to deploy. Its value equality follows the
 * same single-reference rule as BootImageConfig.
 */
using System;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostRuntimeManagement
{
    /// <summary>
    /// Configuration of the driver collection which should be used for deployment.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DriverCollectionConfig
    {
        [DataMember]
        public PackageReference PackageReference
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

            DriverCollectionConfig dataObj = obj as DriverCollectionConfig;
            if (dataObj == null)
            {
                return false;
            }

            // When the other side has a reference, its Equals decides, and PackageReference.Equals
            // returns false for a null argument. A null there matches only a null here.
            return (dataObj.PackageReference != null && dataObj.PackageReference.Equals(this.PackageReference) || 
                dataObj.PackageReference == null && this.PackageReference == null);
        }

        public override int GetHashCode()
        {
            // A null reference hashes to 0, matching the both-null case in Equals.
            return this.PackageReference == null ? 0 : this.PackageReference.GetHashCode();
        } 
    }
}
