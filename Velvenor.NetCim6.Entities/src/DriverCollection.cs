/*
 * Describes a named driver collection for one hardware type and one OS version and architecture,
 * stored in a package referenced by PackageID.
 */
namespace Velvenor.NetCim6.Entities
{
    using System;
    
    public partial class DriverCollection
    {
        public int ID { get; set; }
        public int HardwareTypeID { get; set; }
        public string PackageID { get; set; }
        /// <summary>
        /// OSVersion and OSArchitecture are integer codes; VirtualOS carries the same pair.
        /// </summary>
        public int OSVersion { get; set; }
        public int OSArchitecture { get; set; }
        public System.DateTime CreationTime { get; set; }
        public Nullable<int> PackageDistributionState { get; set; }
        public string Name { get; set; }
    
        public virtual HardwareType HardwareType { get; set; }
        public virtual Package Package { get; set; }
    }
}
