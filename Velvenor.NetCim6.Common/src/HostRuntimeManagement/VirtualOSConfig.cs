/*
 * Holds one virtual OS setting as a data-contract object with value equality. Equals compares all
 * six properties: a package reference or item list that is null on both sides counts as equal, and
 * null on one side as unequal. GetHashCode combines the same properties with XOR, and a null value
 * adds zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Velvenor.NetCim6.Common.VirtualOSManagement;

namespace Velvenor.NetCim6.Common.HostRuntimeManagement
{
    /// <summary>
    /// The configuration of a virtual OS which should be present during the deployment.
    /// </summary>
    [Serializable]
    [DataContract]
    public class VirtualOSConfig
    {
        [DataMember]
        public String Name
        {
            get;
            set;
        }

        [DataMember]
        public OSVersion OSVersion
        {
            get;
            set;
        }

        [DataMember]
        public OSArchitecture OSArchitecture
        {
            get;
            set;
        }

        /// <summary>
        /// Compared with ==, so two times match when their ticks match, whatever their
        /// DateTimeKind.
        /// </summary>
        [DataMember]
        public DateTime TargetVersionModificationTime
        {
            get;
            set;
        }

        [DataMember]
        public VirtualOSPackageReference PackageReference
        {
            get;
            set;
        }

        [DataMember]
        public List<VirtualOSVersionItem> VirtualOSVersionItems
        {
            get;
            set;
        }

        /// <summary>
        /// The name comparison is ordinal here, unlike the String.Compare calls elsewhere.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            VirtualOSConfig dataObj = obj as VirtualOSConfig;
            if (dataObj == null)
            {
                return false;
            }

            // When the other reference is non-null, its Equals receives this config's reference,
            // which may be null, and decides the result. Items are matched pairwise in list order
            // through each item's Equals, so lists of different lengths are unequal.
            return dataObj.Name == this.Name &&
                dataObj.OSVersion == this.OSVersion &&
                dataObj.OSArchitecture == this.OSArchitecture &&
                dataObj.TargetVersionModificationTime == this.TargetVersionModificationTime &&
                ((dataObj.PackageReference != null && dataObj.PackageReference.Equals(this.PackageReference)) ||
                (dataObj.PackageReference == null && this.PackageReference == null)) &&
                ((dataObj.VirtualOSVersionItems != null && this.VirtualOSVersionItems != null &&
                dataObj.VirtualOSVersionItems.SequenceEqual(this.VirtualOSVersionItems)) ||
                (dataObj.VirtualOSVersionItems == null && this.VirtualOSVersionItems == null));
        }

        public override int GetHashCode()
        {
            int hashCode = (Name == null ? 0 : Name.GetHashCode()) ^ OSVersion.GetHashCode() ^ OSArchitecture.GetHashCode() ^
                TargetVersionModificationTime.GetHashCode() ^ (PackageReference == null ? 0 : PackageReference.GetHashCode());
            // XOR over the items ignores their order, unlike Equals, so reordered lists can share
            // a hash.
            if (VirtualOSVersionItems != null)
            {
                // Two equal items at any positions cancel each other out, so a list holding such a
                // pair hashes as if neither were present.
                foreach(VirtualOSVersionItem item in VirtualOSVersionItems)
                {
                    hashCode ^= item.GetHashCode();
                }
            }
            return hashCode;
        }
    }
}
