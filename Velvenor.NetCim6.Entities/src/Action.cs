/*
 * Holds one row of an action: a PowerShell code block with a reboot-after-execution flag. It is
 * tied to a package by PackageID and placed into deployment sequences through ActionAssignment
 * rows.
 */
namespace Velvenor.NetCim6.Entities
{
    using System;
    using System.Collections.Generic;
    
    public partial class Action
    {
        public Action()
        {
            // Starts the collection empty, so a new action can take assignments without a null
            // check.
            this.ActionAssignment = new HashSet<ActionAssignment>();
        }
    
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string PowerShellCodeBlock { get; set; }
        public bool RebootAfterExecution { get; set; }
        public string PackageID { get; set; }
        public System.DateTime CreationTime { get; set; }
        public Nullable<int> PackageDistributionState { get; set; }
    
        public virtual ICollection<ActionAssignment> ActionAssignment { get; set; }
        public virtual Package Package { get; set; }
    }
}
