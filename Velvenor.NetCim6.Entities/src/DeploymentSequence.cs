/*
 * Describes a deployment sequence built on exactly one virtual OS version, through the required
 * VirtualOSVersionID. It carries unattend XML, its action assignments, its variables and the host
 * groups it is assigned to.
 */
namespace Velvenor.NetCim6.Entities
{
    using System;
    using System.Collections.Generic;
    
    public partial class DeploymentSequence
    {
        public DeploymentSequence()
        {
            // All three collections start empty, so a new sequence can gather actions, assignments
            // and variables before it is saved.
            this.ActionAssignment = new HashSet<ActionAssignment>();
            this.DeploymentSequenceAssignment = new HashSet<DeploymentSequenceAssignment>();
            this.Variable = new HashSet<Variable>();
        }
    
        public int ID { get; set; }
        public int VirtualOSVersionID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string UnattendXml { get; set; }
        public System.DateTime CreationTime { get; set; }
    
        public virtual ICollection<ActionAssignment> ActionAssignment { get; set; }
        public virtual ICollection<DeploymentSequenceAssignment> DeploymentSequenceAssignment { get; set; }
        public virtual ICollection<Variable> Variable { get; set; }
        public virtual VirtualOSVersion VirtualOSVersion { get; set; }
    }
}
