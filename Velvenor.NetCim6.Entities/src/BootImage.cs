/*
 * Describes a boot image stored in a package referenced by PackageID, with an IsDefault flag and a
 * creation time.
 */
namespace Velvenor.NetCim6.Entities
{
    using System;
    
    public partial class BootImage
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsDefault { get; set; }
        /// <summary>
        /// A string, because Package keys are strings rather than the integer IDs used elsewhere.
        /// </summary>
        public string PackageID { get; set; }
        public System.DateTime CreationTime { get; set; }
        public Nullable<int> PackageDistributionState { get; set; }
    
        public virtual Package Package { get; set; }
    }
}
