/*
 * Flattens a package distribution record together with the content server name, both
 * PackageRevision and Revision, and the package's entity fields; it has no navigation properties.
 */
namespace Velvenor.NetCim6.Entities
{
    using System;
    
    public partial class DistributedPackageSummary
    {
        public int ID { get; set; }
        public string PackageID { get; set; }
        public int PackageRevision { get; set; }
        public int ContentServerID { get; set; }
        public string ContentServerName { get; set; }
        public int Revision { get; set; }
        public int State { get; set; }
        public System.DateTime StateTime { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// The entity fields and IsAllocated are nullable, so a row may lack them.
        /// </summary>
        public Nullable<int> EntityID { get; set; }
        public Nullable<int> EntityType { get; set; }
        public string EntityName { get; set; }
        public Nullable<bool> IsAllocated { get; set; }
    }
}
