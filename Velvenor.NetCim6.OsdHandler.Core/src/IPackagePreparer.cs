using System.Collections.Generic;
using Velvenor.NetCim6.Common.HostRuntimeManagement;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Sorts the package resources in a way they are not overwritten by other packages.
    /// </summary>
    interface IPackagePreparer
    {
        /// <summary>
        /// The order of preparation matters because later packages could overwrite resources of
        /// earlier ones.
        /// </summary>
        void PreparePackages(string packageDirectoryPath, IEnumerable<PackageReferenceState> packageReferenceStates, IEnumerable<PackageResourceState> packageResourceStates);
    }
}
