/*
 * Has the same fields as Action, including a PowerShell block, a reboot flag and a package link,
 * but it has no deployment sequence assignments.
 */
namespace Velvenor.NetCim6.Entities
{
    using System;
    
    public partial class SystemAction
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string PowerShellCodeBlock { get; set; }
        public bool RebootAfterExecution { get; set; }
        /// <summary>
        /// Matches Package's string key.
        /// </summary>
        public string PackageID { get; set; }
        public System.DateTime CreationTime { get; set; }
        public Nullable<int> PackageDistributionState { get; set; }
    
        public virtual Package Package { get; set; }
    }
}
