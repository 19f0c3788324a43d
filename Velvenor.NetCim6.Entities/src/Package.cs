/*
 * Describes a package keyed by a string ID, with a revision number and time, and optionally tagged
 * with an entity type, ID and name. It links to the actions, boot images, virtual OSes, system
 * actions and driver collections stored in it, to its resources and to its distribution records.
 */
namespace Velvenor.NetCim6.Entities
{
    using System;
    using System.Collections.Generic;
    
    public partial class Package
    {
        public Package()
        {
            // All seven collections start empty, so a new package can be filled before it is
            // saved.
            this.Action = new HashSet<Action>();
            this.BootImage = new HashSet<BootImage>();
            this.VirtualOS = new HashSet<VirtualOS>();
            this.PackageResource = new HashSet<PackageResource>();
            this.DistributedPackage = new HashSet<DistributedPackage>();
            this.SystemAction = new HashSet<SystemAction>();
            this.DriverCollection = new HashSet<DriverCollection>();
        }
    
        /// <summary>
        /// A string key, unlike the integer ID keys of the other entities; every PackageID field
        /// here is a string to match it.
        /// </summary>
        public string ID { get; set; }
        public int Revision { get; set; }
        public System.DateTime RevisionTime { get; set; }
        /// <summary>
        /// EntityType, EntityID and EntityName are nullable, so a package may exist without them.
        /// </summary>
        public Nullable<int> EntityType { get; set; }
        public Nullable<int> EntityID { get; set; }
        public string EntityName { get; set; }
    
        public virtual ICollection<Action> Action { get; set; }
        public virtual ICollection<BootImage> BootImage { get; set; }
        public virtual ICollection<VirtualOS> VirtualOS { get; set; }
        public virtual ICollection<PackageResource> PackageResource { get; set; }
        public virtual ICollection<DistributedPackage> DistributedPackage { get; set; }
        public virtual ICollection<SystemAction> SystemAction { get; set; }
        public virtual ICollection<DriverCollection> DriverCollection { get; set; }
    }
}
