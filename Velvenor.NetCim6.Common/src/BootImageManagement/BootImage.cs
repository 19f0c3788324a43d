/*
 * Extends the boot image name and description with stored identity: an ID, the attached Package, a
 * default flag, a creation time and a distribution state, all serialized as data-contract members.
 * Equality builds on the base class: base.Equals checks Name and Description, and then this class
 * compares its own five fields. The hash XORs the base hash with the hash of each of those fields,
 * so equal instances always hash alike.
 */
using System;
using System.Runtime.Serialization;
using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.Common.BootImageManagement
{
    [DataContract]
    public class BootImage : BootImageAttributes
    {

        #region Properties

        [DataMember]
        public int ID { get; set; }


        [DataMember]
        public Package Package { get; set; }


        [DataMember]
        public bool IsDefault { get; set; }


        [DataMember]
        public DateTime CreationTime { get; set; }


        [DataMember]
        public PackageDistributionSummaryState PackageDistributionState { get; set; }


        #endregion

        #region Object Handling

        // Equals()
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            BootImage otherBootImage = obj as BootImage;
            if (otherBootImage == null)
            {
                return false;
            }
            // Package is compared null-aware: two null packages match, and otherwise the other
            // side's Package.Equals decides against this Package. A null Package here with a
            // non-null one on the other side therefore gives false. The distribution state is a
            // value type compared with ==.
            if (base.Equals(obj) && 
                otherBootImage.ID == ID &&
                ((otherBootImage.Package == null && Package == null) || (otherBootImage.Package != null && otherBootImage.Package.Equals(Package))) &&
                otherBootImage.IsDefault == IsDefault &&
                otherBootImage.CreationTime == CreationTime &&
                otherBootImage.PackageDistributionState == PackageDistributionState)
            {
                return true;
            }
            return false;
        }

        // GetHashCode()
        public override int GetHashCode()
        {
            // A null Package contributes 0. An int hashes to itself and a bool to 1 for true and 0
            // for false, so ID 7 with IsDefault true contributes 7 ^ 1 = 6 before the other terms
            // are mixed in.
            return base.GetHashCode() ^
                   ID.GetHashCode() ^
                   (Package != null ? Package.GetHashCode() : 0) ^
                   IsDefault.GetHashCode() ^
                   CreationTime.GetHashCode() ^
                   PackageDistributionState.GetHashCode();
        }

        #endregion

    }

}
