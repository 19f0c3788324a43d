/*
 * Identifies a package by ID and revision. The data contract also admits a
 * VirtualOSPackageReference in its place.
 */
using System;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostRuntimeManagement
{
    /// <summary>
    /// PackageReference representing a reference to a package (by ID, Revision).
    /// </summary>
    [Serializable]
    [KnownType(typeof(VirtualOSPackageReference))]
    [DataContract]
    public class PackageReference
    {
        [DataMember]
        public String PackageID
        {
            get;
            set;
        }

        [DataMember]
        public int Revision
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

            PackageReference dataObj = obj as PackageReference;
            if (dataObj == null)
            {
                return false;
            }

            // Package IDs match under culture-sensitive String.Compare, with two nulls equal, and
            // revisions must be identical. For example, ID "pkg" at revision 3 equals "pkg" at
            // revision 3 but not at revision 4.
            return String.Compare(dataObj.PackageID, this.PackageID) == 0 && dataObj.Revision == this.Revision;
        }

        public override int GetHashCode()
        {
            // A null ID adds 0, and an int's hash is the value itself.
            return (PackageID == null ? 0 : PackageID.GetHashCode()) ^ Revision.GetHashCode();
        }
    }
}
