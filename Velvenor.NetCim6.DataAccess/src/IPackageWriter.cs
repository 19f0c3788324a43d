/*
 * Declares write access to packages by string ID: bulk add and delete, an update that takes
 * resource infos per package ID and returns packages, and an age-based cleanup that returns a
 * collection of IDs.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.DataAccess
{
    public interface IPackageWriter
    {
        void AddPackages(IEnumerable<string> ids);
        IEnumerable<Package> UpdatePackages(IDictionary<string, IEnumerable<ResourceInfo>> packages);
        void DeletePackages(IEnumerable<string> ids);
        ICollection<string> CleanupPackages(int maxAgePackageNotReferenced);
    }
}
