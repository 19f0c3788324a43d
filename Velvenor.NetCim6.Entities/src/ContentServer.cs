/*
 * Describes a content server with internal and external names, each with its own SSL flag, and
 * optional business start and end times. It links to the host groups assigned to it and to its
 * distributed packages.
 */
namespace Velvenor.NetCim6.Entities
{
    using System;
    using System.Collections.Generic;
    
    public partial class ContentServer
    {
        public ContentServer()
        {
            // Both collections start empty, so a new server can be filled before it is saved.
            this.ContentServerAssignment = new HashSet<ContentServerAssignment>();
            this.DistributedPackage = new HashSet<DistributedPackage>();
        }
    
        public int ID { get; set; }
        public string InternalName { get; set; }
        public bool InternalSslEnabled { get; set; }
        public string ExternalName { get; set; }
        public bool ExternalSslEnabled { get; set; }
        public string Description { get; set; }
        public System.DateTime CreationTime { get; set; }
        /// <summary>
        /// Nullable, so a server may have no business start or end time stored.
        /// </summary>
        public Nullable<System.TimeSpan> BusinessStartTime { get; set; }
        public Nullable<System.TimeSpan> BusinessEndTime { get; set; }
        public Nullable<int> PackageDistributionState { get; set; }
    
        public virtual ICollection<ContentServerAssignment> ContentServerAssignment { get; set; }
        public virtual ICollection<DistributedPackage> DistributedPackage { get; set; }
    }
}
