/*
 * Declares data access for distributed packages: allocated packages are added under a given state,
 * updated through a map of revisions, moved between states, deleted and listed, alongside content
 * server business time blocks.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.DataAccess
{
    public interface IPackageDistributionDataAccess
    {
        ICollection<int> AddDistributedPackages(IEnumerable<AllocatedPackage> allocatedPackages, PackageDistributionState state);
        /// <summary>
        /// All entries in the revision map receive the same state passed with it.
        /// </summary>
        int UpdateDistributedPackages(IDictionary<int, int> revisions, PackageDistributionState state);
        /// <summary>
        /// The call names both the state it expects and the state to set, along with an error
        /// message, and returns content server IDs through the out collection.
        /// </summary>
        int UpdateDistributedPackageState(IEnumerable<int> ids, PackageDistributionState requiredState, PackageDistributionState newState, string errorMessage, out ICollection<int> contentServerIDs);
        int DeleteDistributedPackages(IEnumerable<int> ids);
        ListResult<DistributedPackage> ListDistributedPackages(DistributedPackageFilter filter = null, IEnumerable<OrderDefinition<DistributedPackagePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000);
        ICollection<AllocatedPackage> ListAllocatedPackages();
        /// <summary>
        /// The time block is nullable, so a content server ID can map to null instead of a block.
        /// </summary>
        IDictionary<int, BusinessTimeBlock?> ListContentServerBusinessTimeBlocks();
    }
}
