/*
 * Holds the editable settings of a host group and checks rules that attributes alone cannot
 * express. Validate collects every rule failure as a ValidationResult keyed by a message name,
 * rather than stopping at the first. It covers the content server IDs, the deployment sequence
 * assignments, each assignment's own Validate results, and the native-boot limit of one
 * assignment. Equals compares the scalar fields, the HostPassword value and both lists in order.
 * GetHashCode XORs the same fields, so list order does not affect the hash.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostGroupManagement
{
    [DataContract]
    [KnownType(typeof(HostGroup))]
    public class HostGroupAttributes : IHostGroupAttributes, IValidatableObject
    {
        [DataMember]
        [Required(ErrorMessage = "InvalidHostGroupName")]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public bool NativeBootEnabled { get; set; }

        [DataMember]
        public int BootMenuTimeout { get; set; }

        [DataMember]
        public HashValue HostPassword { get; set; }

        /// <summary>
        /// Equals compares this list in order, so [1, 2] and [2, 1] are unequal.
        /// </summary>
        [DataMember]
        public IList<int> ContentServerIDs { get; set; }

        [DataMember]
        public IList<DeploymentSequenceAssignment> DeploymentSequenceAssignments { get; set; }

        /// <summary>
        /// Example: ContentServerIDs [2, 0, 2] yields InvalidContentServerID and
        /// DuplicateContentServerID. A null or empty list yields only NoContentServerIDDefined.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var result = new List<ValidationResult>();
            if (ContentServerIDs == null || ContentServerIDs.Count() == 0)
            {
                result.Add(new ValidationResult("NoContentServerIDDefined"));
            }

            // The empty case is reported above, so the per-element rules run only on a non-empty
            // list.
            if (ContentServerIDs != null && ContentServerIDs.Any())
            {
                if (ContentServerIDs.Any(x => x <= 0))
                {
                    result.Add(new ValidationResult("InvalidContentServerID"));
                }

                // Distinct drops repeats, so any repeated ID makes its count smaller than Count.
                if (ContentServerIDs.Count != ContentServerIDs.Distinct().Count())
                {
                    result.Add(new ValidationResult("DuplicateContentServerID"));
                }
            }

            if (DeploymentSequenceAssignments == null || DeploymentSequenceAssignments.Count() == 0)
            {
                result.Add(new ValidationResult("NoDeploymentSequenceAssignmentsDefined"));
            }

            if (DeploymentSequenceAssignments != null && DeploymentSequenceAssignments.Any())
            {
                if (DeploymentSequenceAssignments.Any(x => x.DeploymentSequenceID <= 0))
                {
                    result.Add(new ValidationResult("InvalidDeploymentSequenceID"));
                }

                // Duplicates are judged by DeploymentSequenceID alone. Two assignments for
                // sequence 5 count as duplicates even if their other fields differ.
                if (DeploymentSequenceAssignments.Count != DeploymentSequenceAssignments.Select(x => x.DeploymentSequenceID).Distinct().Count())
                {
                    result.Add(new ValidationResult("DuplicateDeploymentSequence"));
                }

                foreach (DeploymentSequenceAssignment item in DeploymentSequenceAssignments)
                {
                    // Each assignment's own errors are appended, so the result may hold several
                    // entries coming from different assignments.
                    ICollection<ValidationResult> deploymentSequenceAssignmentErrors = item.Validate();
                    result.AddRange(deploymentSequenceAssignmentErrors);
                }

                // With native boot on, two or more assignments add
                // MoreThanOneDeploymentSequenceAssignmentDefined; a single assignment passes.
                if (NativeBootEnabled && DeploymentSequenceAssignments.Count() > 1)
                {
                    result.Add(new ValidationResult("MoreThanOneDeploymentSequenceAssignmentDefined"));
                }
            }
            return result;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            HostGroupAttributes hostGroup = obj as HostGroupAttributes;
            if (hostGroup == null)
            {
                return false;
            }

            if (String.Compare(hostGroup.Name, this.Name) != 0 ||
                String.Compare(hostGroup.Description, this.Description) != 0 ||
                hostGroup.NativeBootEnabled != this.NativeBootEnabled ||
                hostGroup.BootMenuTimeout != this.BootMenuTimeout)
            {
                return false;
            }

            // HostPassword may be null on either side; both null counts as equal.
            if (!object.Equals(hostGroup.HostPassword, this.HostPassword))
            {
                return false;
            }

            // Mismatched nulls fail. Because && binds tighter than ||, SequenceEqual runs only
            // when the references differ and both lists are non-null.
            if ((hostGroup.ContentServerIDs == null && this.ContentServerIDs != null) ||
                (hostGroup.ContentServerIDs != null && this.ContentServerIDs == null) ||
                !ReferenceEquals(hostGroup.ContentServerIDs, this.ContentServerIDs) &&
                !hostGroup.ContentServerIDs.SequenceEqual(this.ContentServerIDs))
            {
                return false;
            }


            if ((hostGroup.DeploymentSequenceAssignments == null && this.DeploymentSequenceAssignments != null) ||
                (hostGroup.DeploymentSequenceAssignments != null && this.DeploymentSequenceAssignments == null) ||
                !ReferenceEquals(hostGroup.DeploymentSequenceAssignments, this.DeploymentSequenceAssignments) &&
                !hostGroup.DeploymentSequenceAssignments.SequenceEqual(this.DeploymentSequenceAssignments))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // HostPassword contributes 0 when null, consistent with Equals treating two null
            // passwords as equal.
            int hashCode = (this.Name != null ? this.Name.GetHashCode() : 0) ^
                (this.Description != null ? this.Description.GetHashCode() : 0) ^
                this.NativeBootEnabled.GetHashCode() ^
                this.BootMenuTimeout.GetHashCode() ^
                (this.HostPassword != null ? this.HostPassword.GetHashCode() : 0);

            // XOR over the list items ignores order, and an ID present twice cancels out; for
            // example, [4, 4] adds nothing to the hash.
            if (this.ContentServerIDs != null)
            {
                foreach (int contentServerID in this.ContentServerIDs)
                {
                    hashCode = hashCode ^ contentServerID.GetHashCode();
                }
            }

            if (this.DeploymentSequenceAssignments != null)
            {
                foreach (DeploymentSequenceAssignment deploymentSequenceAssignment in this.DeploymentSequenceAssignments)
                {
                    hashCode = hashCode ^ deploymentSequenceAssignment.GetHashCode();
                }
            }

            return hashCode;
        }

    }
}
