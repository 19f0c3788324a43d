/*
 * Declares read access to packages, which have string IDs: a paged listing, a fetch by ID, batch
 * checks whose offending IDs come back through out collections, and a resource summary per
 * package.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.DataAccess
{
    public interface IPackageReader
    {
        ListResult<Package> ListPackages(PackageFilter filter = null, IEnumerable<OrderDefinition<PackagePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000);
        Package GetPackage(string id);
        bool PackageIDExists(IEnumerable<string> ids, out ICollection<string> unknownIDs);
        bool ArePackagesNew(IEnumerable<string> ids, out ICollection<string> invalidPackageIDs);
        ResourceSummary GetPackageResourceSummary(string id);
    }
}
