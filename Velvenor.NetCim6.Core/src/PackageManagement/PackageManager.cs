using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.PackageManagement;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core.PackageManagement
{
    /// <summary>
    /// Packages are folders under the package root named after their six hex digit IDs. A package
    /// gets a new revision when its folder content has changed on update. Once started, the
    /// cleanup runs every PackageCleanupInterval seconds.
    /// </summary>
    internal class PackageManager : IInternalPackageManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string packageRootPath;
        private readonly IPackageValidation validation;
        private readonly IPackageDataAccess dataAccess;
        private readonly IResourceReader resourceReader;
        private readonly IPackageCleanupHandler cleanupHandler;
        private readonly IGlobalConfig globalConfig;
        private readonly object lockObject = new object();
        private Base16IDGenerator idGenerator;
        private Timer timer;

        public PackageManager(string packageRootPath, IPackageValidation validation, IPackageDataAccess dataAccess, IResourceReader resourceReader, IPackageCleanupHandler cleanupHandler, IGlobalConfig globalConfig)
        {
            // An empty path is also reported as ArgumentNullException.
            if (String.IsNullOrEmpty(packageRootPath))
                throw new ArgumentNullException(nameof(packageRootPath));

            this.packageRootPath = packageRootPath;
            this.validation = validation ?? throw new ArgumentNullException(nameof(validation));
            this.dataAccess = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));
            this.resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));
            this.cleanupHandler = cleanupHandler ?? throw new ArgumentNullException(nameof(cleanupHandler));
            this.globalConfig = globalConfig ?? throw new ArgumentNullException(nameof(globalConfig));
        }

        public event DeletePackageHandler OnDeletePackages;

        public ListResult<Package> ListPackages(PackageFilter filter = null, IEnumerable<OrderDefinition<PackagePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            return ManagerCall.Execute(Log, "listing packages", () => dataAccess.ListPackages(filter, orderDefinitions, skip, take));
        }

        /// <summary>
        /// IDs count up from the highest stored one.
        /// </summary>
        public string CreatePackage()
        {
            return ManagerCall.Execute(Log, "creating a package", () =>
            {
                string id;
                lock (lockObject)
                {
                    // The generator is seeded once per instance, on the first create, from the
                    // highest stored ID. Later creates count on in memory.
                    if (idGenerator == null)
                    {
                        var order = new[] { new OrderDefinition<PackagePropertyName> { PropertyName = PackagePropertyName.ID, SortOrder = SortOrder.Descending } };
                        var last = dataAccess.ListPackages(null, order, 0, 1).Items.FirstOrDefault();
                        int number;
                        // The stored ID is read as hex, so "00001F" gives 31. With no package, or
                        // an ID that does not parse, the seed is 0.
                        idGenerator = new Base16IDGenerator(last != null && int.TryParse(last.ID, NumberStyles.HexNumber, null, out number) ? number : 0);
                    }

                    // Taking the ID and storing it share one lock, so two concurrent creates in
                    // this instance cannot take the same ID.
                    id = idGenerator.NextID;
                    dataAccess.AddPackages(new[] { id });
                }

                // The folder is created outside the lock, after the record. CreateDirectory does
                // nothing if the folder already exists.
                Directory.CreateDirectory(Path.Combine(packageRootPath, id));
                Log.InfoFormat("Package '{0}' created.", id);
                return id;
            });
        }

        public string GetPackageSourcePath(string packageID)
        {
            return ManagerCall.Execute(Log, "getting the package source path", () =>
            {
                validation.ValidateGetPackage(packageID);
                return Path.Combine(packageRootPath, packageID);
            });
        }

        /// <summary>
        /// Reads the resources of each package folder and stores them.
        /// </summary>
        public IEnumerable<Package> UpdatePackages(params string[] packageIDs)
        {
            return ManagerCall.Execute(Log, "updating packages", () =>
            {
                // Distinct keeps ToDictionary from throwing on a repeated ID. Each ID is validated
                // through GetPackageSourcePath, and the first invalid one throws before anything
                // is stored.
                var resources = packageIDs.Distinct().ToDictionary(x => x, x => (IEnumerable<ResourceInfo>)resourceReader.GetResources(GetPackageSourcePath(x)));
                return dataAccess.UpdatePackages(resources);
            });
        }

        public Package GetPackage(string packageID)
        {
            return ManagerCall.Execute(Log, "getting a package", () =>
            {
                validation.ValidateGetPackage(packageID);
                return dataAccess.GetPackage(packageID);
            });
        }

        public ResourceSummary GetPackageResourceSummary(string packageID, int revision)
        {
            return ManagerCall.Execute(Log, "getting a package resource summary", () =>
            {
                // Only the current revision is served. Asking for revision 3 of a package at
                // revision 4 fails. GetPackage validates the ID first.
                if (GetPackage(packageID).Revision != revision)
                    throw new NetCimBusinessException(ErrorCode.RequestedRevisionOfPackageNotCurrent, packageID);

                return dataAccess.GetPackageResourceSummary(packageID);
            });
        }

        public int CleanupPackages()
        {
            return ManagerCall.Execute(Log, "cleaning up packages", () => cleanupHandler.CleanupPackages());
        }

        /// <summary>
        /// The subscribers drop the packages' distributions first, then call CompleteDeletePackages.
        /// </summary>
        public void DeletePackages(IEnumerable<string> packageIDs)
        {
            ManagerCall.Execute(Log, "deleting packages", () =>
            {
                validation.ValidateDeletePackages(packageIDs);
                // With no subscriber, nothing is deleted: the records stay until
                // CompleteDeletePackages is called.
                OnDeletePackages?.Invoke(packageIDs);
            });
        }

        /// <summary>
        /// The package folders go with the next cleanup.
        /// </summary>
        public void CompleteDeletePackages(IEnumerable<string> packageIDs)
        {
            // The IDs are not validated here; DeletePackages checks them before the subscribers
            // are called.
            ManagerCall.Execute(Log, "deleting packages", () => dataAccess.DeletePackages(packageIDs));
        }

        public bool IsPackageNew(string packageID)
        {
            return ManagerCall.Execute(Log, "checking a package", () =>
            {
                ICollection<string> invalidPackageIDs;
                return dataAccess.ArePackagesNew(new[] { packageID }, out invalidPackageIDs);
            });
        }

        public void Start()
        {
            lock (lockObject)
            {
                if (timer == null)
                {
                    // The interval is in seconds and read once at Start, so a changed setting
                    // applies only after Stop and Start. Unlike the log cleanup, the first run
                    // comes after one interval, not at start.
                    var interval = TimeSpan.FromSeconds(globalConfig.PackageCleanupInterval);
                    timer = new Timer(x => Cleanup(), null, interval, interval);
                }
            }
        }

        public void Stop()
        {
            lock (lockObject)
            {
                if (timer != null)
                {
                    // Dispose does not wait, so a cleanup already running can finish after Stop
                    // returns.
                    timer.Dispose();
                    timer = null;
                }
            }
        }

        private void Cleanup()
        {
            try
            {
                // The handler is called directly, and every failure is logged here so no exception
                // escapes the timer thread.
                cleanupHandler.CleanupPackages();
            }
            catch (Exception e)
            {
                Log.Error("Scheduled cleanup of packages failed.", e);
            }
        }
    }
}
