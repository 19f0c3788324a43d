/*
 * Removes stale package data in two passes. The data access layer is asked to clean up package
 * records using the configured maximum age for unreferenced packages. Then folders under the
 * package root whose names are not known package IDs are deleted from disk. CleanupPackages runs
 * the record pass first and the folder pass second, and a failure in the first stops the run
 * before any folder is touched. Each pass logs unexpected errors and wraps them in
 * NetCimException.
 */
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.DataAccess;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Velvenor.NetCim6.Core
{
    internal class PackageCleanupHandler : IPackageCleanupHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string packageRootPath;
        private readonly IPackageDataAccess dataAccess;
        private readonly IGlobalConfig globalConfig;

        public PackageCleanupHandler(IPackageDataAccess dataAccess, string packageRootPath, IGlobalConfig globalConfig)
        {
            if (dataAccess == null)
                throw new ArgumentNullException("dataAccess");

            // An empty root path is rejected as well, with the same exception type.
            if (String.IsNullOrEmpty(packageRootPath))
                throw new ArgumentNullException("packageRootPath");

            if (globalConfig == null)
                throw new ArgumentNullException("globalConfig");

            this.dataAccess = dataAccess;
            this.packageRootPath = packageRootPath;
            this.globalConfig = globalConfig;
        }

        public void CleanupNotReferencedPackageEntities()
        {
            try
            {
                var maxAgePackageNoReferenced = this.globalConfig.MaxAgePackageNotReferenced;
                Log.DebugFormat("Cleanup not referenced package entities. MaxAgePackageNoReferenced:'{0}'", maxAgePackageNoReferenced);

                // The returned collection of package IDs is used only to log its count and
                // contents.
                var packageIDs = this.dataAccess.CleanupPackages(maxAgePackageNoReferenced);

                Log.InfoFormat("Cleanup not referenced package entities successfully done. Count: {0}, Package IDs: {1}", packageIDs.Count, String.Join(", ", packageIDs));
            }
            catch (NetCimDataAccessException)
            {
                // Data access failures are rethrown as they are, without logging or wrapping here.
                throw;
            }
            catch (Exception exception)
            {
                Log.Error("An unexpected exception occurred while cleaning up not referenced package entities.", exception);
                throw new NetCimException("An unexpected exception occurred while cleaning up not referenced package entities.", exception);
            }
        }

        public void CleanupPackageSourceContent()
        {
            try
            {
                Log.DebugFormat("Cleaning up package root directory.");
                // Only direct subdirectories are read, and each folder's name, not its full path,
                // is treated as a package ID.
                var packageIDs = Directory.GetDirectories(this.packageRootPath).ToList()
                    .Select(x => Path.GetFileName(x)).ToList();

                ICollection<string> notExistingPackageIDs;
                // When every folder name matches a known package, nothing is deleted.
                if (!this.dataAccess.PackageIDExists(packageIDs, out notExistingPackageIDs))
                {
                    Log.DebugFormat("Package root path contains unknown package folders. Count: {0}.", notExistingPackageIDs.Count);

                    foreach (var packageID in notExistingPackageIDs)
                    {
                        var packagePath = System.IO.Path.Combine(this.packageRootPath, packageID);

                        Log.DebugFormat("Deleting package directory '{0}'.", packageID);
                        try
                        {
                            // The existence check skips folders that are already gone.
                            if (Directory.Exists(packagePath))
                            {
                                // Deletion is recursive, so the folder's whole content goes with
                                // it.
                                Directory.Delete(packagePath, true);
                            }
                        }
                        catch (Exception exception)
                        {
                            // A failed deletion is only logged, so the remaining unknown folders
                            // are still processed.
                            Log.ErrorFormat("Delete package directory '{0}' failed.", packageID, exception);
                        }
                    }
                }

                Log.InfoFormat("Cleaning up package root directory successfully done. Count: {0}, Package IDs: {1}", notExistingPackageIDs.Count, String.Join(", ", notExistingPackageIDs));
            }
            catch (Exception exception)
            {
                Log.Error("An unexpected exception occurred while cleaning up package root directory.", exception);
                throw new NetCimException("An unexpected exception occurred while cleaning up package root directory.", exception);
            }
        }

        public int CleanupPackages()
        {
            try
            {
                CleanupNotReferencedPackageEntities();
                CleanupPackageSourceContent();

                // Success always returns 0; failures surface only as exceptions.
                return 0;
            }
            catch (NetCimException)
            {
                // Exceptions already wrapped by either pass are rethrown without being logged a
                // second time.
                throw;
            }
            catch (Exception exception)
            {
                Log.Error("An unexpected exception occurred while cleaning up packages.", exception);
                throw new NetCimException("An unexpected exception occurred while cleaning up packages.", exception);
            }
        }
    }
}
