/*
 * Contract for analysing package references into a PackageAnalyseResult: for a set of references,
 * for a set under a given package directory, or for a single package at a known path.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common.HostRuntimeManagement;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    public interface IPackageAnalyser
    {
        PackageAnalyseResult AnalysePackages(IEnumerable<PackageReferenceItem> packageReferenceItems);

        PackageAnalyseResult AnalysePackages(string packageDirectoryPath, IEnumerable<PackageReferenceItem> packageReferenceItems);

        PackageAnalyseResult AnalysePackage(string packagePath, PackageReferenceItem packageReferenceItem);
    }
}
