/*
 * Extends PackageReference with a version number for a virtual OS package.
 */
using System;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostRuntimeManagement
{
    /// <summary>
    /// VirtualOSPackageReference representing a reference to a virtual OS package (by ID, Revision, Version).
    /// </summary>
    [Serializable]
    [DataContract]
    public class VirtualOSPackageReference : PackageReference
    {
        [DataMember]
        public int Version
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

            VirtualOSPackageReference dataObj = obj as VirtualOSPackageReference;
            if (dataObj == null)
            {
                return false;
            }

            // The other object must be a VirtualOSPackageReference. The base ID and revision
            // comparison must then pass, and the versions must match.
            return base.Equals(obj) && dataObj.Version == this.Version;
        }

        public override int GetHashCode()
        {
            // Only Version feeds the hash, so references that differ only in ID or revision hash
            // alike.
            return Version.GetHashCode();
        }
    }
}
