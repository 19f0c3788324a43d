/*
 * Describes a virtual OS stored in a package, with integer OS version and architecture codes,
 * creation and modification times, and its numbered versions.
 */
namespace Velvenor.NetCim6.Entities
{
    using System;
    using System.Collections.Generic;
    
    public partial class VirtualOS
    {
        public VirtualOS()
        {
            // Starts empty, so versions can be added to a new OS before saving.
            this.VirtualOSVersion = new HashSet<VirtualOSVersion>();
        }
    
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int OSVersion { get; set; }
        public int OSArchitecture { get; set; }
        public string PackageID { get; set; }
        public System.DateTime CreationTime { get; set; }
        public System.DateTime ModifiedTime { get; set; }
        public Nullable<int> PackageDistributionState { get; set; }
    
        public virtual ICollection<VirtualOSVersion> VirtualOSVersion { get; set; }
        public virtual Package Package { get; set; }
    }
}
