/*
 * Copies one distributed package summary row into a DistributedPackage model in a single call,
 * holding no state. Integer state and entity type columns are cast to enums, and nullable entity
 * columns fall back to defaults.
 */
using Velvenor.NetCim6.Entities;
using DistributedPackageEntity = Velvenor.NetCim6.Entities.DistributedPackageSummary;

namespace Velvenor.NetCim6.DataAccess
{
    using Common.PackageManagement;

    /// <summary>
    /// Maps the distribution summary to the DistributedPackage model.
    /// </summary>
    internal static class DistributedPackageBuilder
    {
        /// <summary>
        /// The summary is dereferenced without a check, so a null argument throws a
        /// NullReferenceException.
        /// </summary>
        public static DistributedPackage CreateDistributedPackage(DistributedPackageEntity distributedPackageSummary)
        {
            // For example, a row with null EntityID, EntityType and IsAllocated maps to EntityID
            // 0, EntityType Unknown and IsAllocated false. The State cast does no range check.
            return new DistributedPackage
            {
                ID = distributedPackageSummary.ID,
                PackageID = distributedPackageSummary.PackageID,
                PackageRevision = distributedPackageSummary.PackageRevision,
                ContentServerID = distributedPackageSummary.ContentServerID,
                ContentServerName = distributedPackageSummary.ContentServerName,
                Revision = distributedPackageSummary.Revision,
                State = (PackageDistributionState)distributedPackageSummary.State,
                StateTime = distributedPackageSummary.StateTime,
                ErrorMessage = distributedPackageSummary.ErrorMessage,
                EntityID = (int)(distributedPackageSummary.EntityID ?? 0),
                EntityType = (EntityType)(distributedPackageSummary.EntityType ?? (int)EntityType.Unknown),
                EntityName = distributedPackageSummary.EntityName,
                IsAllocated = (bool)(distributedPackageSummary.IsAllocated ?? false)
            };
        }
    }
}
