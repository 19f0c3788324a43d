/*
 * Extends the editable deployment action fields with stored identity: an ID, the attached Package,
 * a creation time, a count of referencing deployment sequences and a distribution state. It
 * satisfies INamingContainer through the Name inherited from DeploymentActionAttributes. Equals
 * first runs the base comparison of name, description, reboot flag and PowerShell code block, and
 * then compares these five fields.
 */
using System;
using System.Runtime.Serialization;
using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.Common.DeploymentActionManagement
{
    [DataContract]
    public class DeploymentAction : DeploymentActionAttributes, INamingContainer
    {

        #region Properties

        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public Package Package { get; set; }

        [DataMember]
        public DateTime CreationTime { get; set; }

        [DataMember]
        public int ReferencedDeploymentSequences { get; set; }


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
            DeploymentAction otherDeploymentAction = obj as DeploymentAction;
            if (otherDeploymentAction == null)
            {
                return false;
            }
            // Package is compared the same way as in BootImage: two nulls match, and otherwise the
            // other side's Package.Equals is called with this Package.
            if (base.Equals(obj) &&
                otherDeploymentAction.ID == ID &&
                ((otherDeploymentAction.Package != null && otherDeploymentAction.Package.Equals(Package)) || (otherDeploymentAction.Package == null && Package == null)) &&
                otherDeploymentAction.CreationTime == CreationTime &&
                otherDeploymentAction.ReferencedDeploymentSequences == ReferencedDeploymentSequences &&
                otherDeploymentAction.PackageDistributionState == PackageDistributionState)
            {
                return true; 
            }
            return false;
        }

        // GetHashCode()
        public override int GetHashCode()
        {
            // Each field that Equals compares feeds the XOR. Because an int hashes to itself,
            // ReferencedDeploymentSequences of 0 leaves the result unchanged.
            return base.GetHashCode() ^
                   ID.GetHashCode() ^
                   (Package != null ? Package.GetHashCode() : 0) ^
                   CreationTime.GetHashCode() ^
                   ReferencedDeploymentSequences.GetHashCode() ^
            PackageDistributionState.GetHashCode();
        }

        #endregion

    }

}
