/*
 * Describes one numbered version of a virtual OS, with the deployment sequences built on it. The
 * OnVirtualOSVersionConfigChanged statement follows this link to flag hosts in the groups assigned
 * those sequences.
 */
namespace Velvenor.NetCim6.Entities
{
    using System;
    using System.Collections.Generic;
    
    public partial class VirtualOSVersion
    {
        public VirtualOSVersion()
        {
            // Starts empty, so sequences can be attached before saving.
            this.DeploymentSequence = new HashSet<DeploymentSequence>();
        }
    
        public int ID { get; set; }
        public int VirtualOSID { get; set; }
        public string Description { get; set; }
        public int Version { get; set; }
        public System.DateTime CreationTime { get; set; }
        public System.DateTime ModifiedTime { get; set; }
    
        public virtual ICollection<DeploymentSequence> DeploymentSequence { get; set; }
        public virtual VirtualOS VirtualOS { get; set; }
    }
}
