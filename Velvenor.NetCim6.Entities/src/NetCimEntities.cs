/*
 * Defines the Entity Framework context, with one DbSet for each entity class shown here. It reads
 * its connection from the configured connection string named NetCimEntities. The partial
 * definition adds calls to the database's config-changed procedures and to the cleanup of log
 * entries and packages. OnModelCreating throws, so the model must come from the mapping the
 * connection string supplies rather than from these classes.
 */
namespace Velvenor.NetCim6.Entities
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public partial class NetCimEntities : DbContext
    {
        /// <summary>
        /// The "name=" form makes Entity Framework look up the connection string by that name in
        /// configuration; it fails if the entry is absent.
        /// </summary>
        public NetCimEntities()
            : base("name=NetCimEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here stops Code First from building a model out of these classes, so the
            // context works only with mapping metadata from its connection string.
            throw new UnintentionalCodeFirstException();
        }
    
        /// <summary>
        /// Each set is named after its entity class. A LINQ query such as Host.Where(h =&gt;
        /// h.ConfigChanged) is translated to SQL against the mapped table.
        /// </summary>
        public virtual DbSet<Action> Action { get; set; }
        public virtual DbSet<ActionAssignment> ActionAssignment { get; set; }
        public virtual DbSet<BootImage> BootImage { get; set; }
        public virtual DbSet<ContentServerAssignment> ContentServerAssignment { get; set; }
        public virtual DbSet<DeploymentSequence> DeploymentSequence { get; set; }
        public virtual DbSet<DeploymentSequenceAssignment> DeploymentSequenceAssignment { get; set; }
        public virtual DbSet<HardwareType> HardwareType { get; set; }
        public virtual DbSet<Host> Host { get; set; }
        public virtual DbSet<HostGroup> HostGroup { get; set; }
        public virtual DbSet<HostGroupPermission> HostGroupPermission { get; set; }
        public virtual DbSet<HostJob> HostJob { get; set; }
        public virtual DbSet<Log> Log { get; set; }
        public virtual DbSet<Option> Option { get; set; }
        public virtual DbSet<PermissionProfile> PermissionProfile { get; set; }
        public virtual DbSet<Revision> Revision { get; set; }
        public virtual DbSet<Setting> Setting { get; set; }
        public virtual DbSet<Variable> Variable { get; set; }
        public virtual DbSet<VariableValue> VariableValue { get; set; }
        public virtual DbSet<VirtualOS> VirtualOS { get; set; }
        public virtual DbSet<VirtualOSVersion> VirtualOSVersion { get; set; }
        public virtual DbSet<Package> Package { get; set; }
        public virtual DbSet<ContentServer> ContentServer { get; set; }
        public virtual DbSet<AllocatedPackage> AllocatedPackage { get; set; }
        public virtual DbSet<PackageResource> PackageResource { get; set; }
        public virtual DbSet<IPConfiguration> IPConfiguration { get; set; }
        public virtual DbSet<NetworkInterface> NetworkInterface { get; set; }
        public virtual DbSet<DistributedPackage> DistributedPackage { get; set; }
        public virtual DbSet<SystemAction> SystemAction { get; set; }
        public virtual DbSet<DistributedPackageSummary> DistributedPackageSummary { get; set; }
        public virtual DbSet<DriverCollection> DriverCollection { get; set; }
        public virtual DbSet<HostGroupBroadcastAddress> HostGroupBroadcastAddress { get; set; }
    }
}
