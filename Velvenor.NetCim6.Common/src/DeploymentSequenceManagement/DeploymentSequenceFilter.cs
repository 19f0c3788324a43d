/*
 * Describes a search over deployment sequences in which each nullable property is an optional
 * criterion, with null meaning "not restricted". Clear resets every criterion, and CheckIsValid
 * accepts the filter only when at least one is set. Equals and GetHashCode compare the five
 * criteria as values.
 */
using System;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.DeploymentSequenceManagement
{
    [DataContract]
    public class DeploymentSequenceFilter : AbstractFilter
    {
        [DataMember]
        public int? ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int? DeploymentActionID { get; set; }

        [DataMember]
        public int? VirtualOSVersionID { get; set; }

        [DataMember]
        public int? HostGroupID { get; set; }

        public override void Clear()
        {
            this.ID = null;
            this.Name = null;
            this.DeploymentActionID = null;
            this.VirtualOSVersionID = null;
            this.HostGroupID = null;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            DeploymentSequenceFilter deploymentSequenceFilter = obj as DeploymentSequenceFilter;
            if (deploymentSequenceFilter == null)
            {
                return false;
            }

            // Lifted != on the nullable IDs treats two nulls as equal and null versus a value as
            // different. String.Compare likewise treats two null names as equal.
            if (deploymentSequenceFilter.ID != this.ID ||
                String.Compare(deploymentSequenceFilter.Name, this.Name) != 0 ||
                deploymentSequenceFilter.DeploymentActionID != this.DeploymentActionID ||
                deploymentSequenceFilter.VirtualOSVersionID != this.VirtualOSVersionID ||
                deploymentSequenceFilter.HostGroupID != this.HostGroupID)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // GetHashCode on an empty nullable returns 0, so a filter with every criterion null
            // hashes to 0.
            return this.ID.GetHashCode() ^
                (this.Name != null ? this.Name.GetHashCode() : 0) ^
                this.DeploymentActionID.GetHashCode() ^
                this.VirtualOSVersionID.GetHashCode() ^
                this.HostGroupID.GetHashCode();
        }

        protected override bool CheckIsValid()
        {
            // A filter with all criteria null returns false. Setting any single criterion, even
            // Name to an empty string, makes it return true.
            return (this.ID != null ||
                this.Name != null ||
                this.DeploymentActionID != null ||
                this.VirtualOSVersionID != null ||
                this.HostGroupID != null);
        }
    }
}
