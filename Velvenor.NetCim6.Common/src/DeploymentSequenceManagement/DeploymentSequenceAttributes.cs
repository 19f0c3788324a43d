/*
 * Holds the editable, data-contract-serialized fields of a deployment sequence and gives them
 * value equality. Equals compares the scalar fields first, then the variable list and the ordered
 * action ID list element by element. GetHashCode folds the same fields together with XOR, so
 * instances that compare equal also hash alike. The KnownType entry lets a DeploymentSequence be
 * serialized where this base type is declared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.DeploymentSequenceManagement
{
    [DataContract]
    [KnownType(typeof(DeploymentSequence))]
    public class DeploymentSequenceAttributes : IDeploymentSequenceAttributes
    {
        [DataMember]
        [Required(ErrorMessage = "InvalidDeploymentSequenceName")]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// RegularExpressionAttribute tests the int's string form and requires the pattern to match
        /// the whole string. So 12 passes, while 0 or -3 fails with InvalidVirtualOSVersionID.
        /// </summary>
        [DataMember]
        [RegularExpression("^[1-9]\\d*", ErrorMessage = "InvalidVirtualOSVersionID")]
        public int VirtualOSVersionID { get; set; }

        [DataMember]
        public string UnattendXml { get; set; }

        [DataMember]
        public UniqueNamingList<AbstractVariable> Variables { get; set; }

        /// <summary>
        /// Equals compares this list position by position, so [4, 7] and [7, 4] are unequal.
        /// </summary>
        [DataMember]
        public IList<int> DeploymentActionIDs { get; set; }  // Ordered list of IDs of deployment actions

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            DeploymentSequenceAttributes deploymentSequenceAttributes = obj as DeploymentSequenceAttributes;
            if (deploymentSequenceAttributes == null)
            {
                return false;
            }

            if (String.Compare(deploymentSequenceAttributes.Name, this.Name) != 0 ||
                String.Compare(deploymentSequenceAttributes.Description, this.Description) != 0 ||
                deploymentSequenceAttributes.VirtualOSVersionID != this.VirtualOSVersionID ||
                String.Compare(deploymentSequenceAttributes.UnattendXml, this.UnattendXml) != 0)
            {
                return false;
            }

            // The first two tests reject a null on only one side. Because && binds tighter than
            // ||, SequenceEqual only runs when the two references differ. That lets two nulls, or
            // one shared list, count as equal without being dereferenced.
            if ((deploymentSequenceAttributes.Variables == null && this.Variables != null) ||
                (deploymentSequenceAttributes.Variables != null && this.Variables == null) ||
                !ReferenceEquals(deploymentSequenceAttributes.Variables, this.Variables) &&
                !deploymentSequenceAttributes.Variables.SequenceEqual(this.Variables))
            {
                return false;
            }

            if ((deploymentSequenceAttributes.DeploymentActionIDs == null && this.DeploymentActionIDs != null) ||
                (deploymentSequenceAttributes.DeploymentActionIDs != null && this.DeploymentActionIDs == null) ||
                !ReferenceEquals(deploymentSequenceAttributes.DeploymentActionIDs, this.DeploymentActionIDs) &&
                !deploymentSequenceAttributes.DeploymentActionIDs.SequenceEqual(this.DeploymentActionIDs))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Null strings contribute 0. XOR ignores order, and a value present twice cancels out;
            // for example, action IDs [3, 3] add nothing. Equal objects still get equal hashes.
            int hashCode = (this.Name != null ? this.Name.GetHashCode() : 0) ^
                (this.Description != null ? this.Description.GetHashCode() : 0) ^
                this.VirtualOSVersionID.GetHashCode() ^
                (this.UnattendXml != null ? this.UnattendXml.GetHashCode() : 0);

            if (this.Variables != null)
            {
                foreach (AbstractVariable variable in this.Variables)
                {
                    hashCode = hashCode ^ variable.GetHashCode();
                }
            }

            if (this.DeploymentActionIDs != null)
            {
                foreach (int deploymentActionID in this.DeploymentActionIDs)
                {
                    hashCode = hashCode ^ deploymentActionID.GetHashCode();
                }
            }

            return hashCode;
        }

    }
}
