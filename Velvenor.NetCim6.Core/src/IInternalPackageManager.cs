/*
 * Adds to the package manager start and stop, a package deletion event, both DeletePackages and
 * CompleteDeletePackages over string ids, and a check whether a package is new.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.Core
{
    /// <summary>
    /// Interface of the internally used package manager
    /// </summary>
    internal interface IInternalPackageManager : IPackageManager
    {
        event DeletePackageHandler OnDeletePackages;

        void DeletePackages(IEnumerable<string> packageIDs);

        void CompleteDeletePackages(IEnumerable<string> packageIDs);

        bool IsPackageNew(string packageID);

        void Start();

        void Stop();
    }
}
