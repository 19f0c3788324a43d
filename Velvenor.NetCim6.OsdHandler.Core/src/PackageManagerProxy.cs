/*
 * Forwards every IPackageManager operation to the package service with retries. Each method builds
 * a lambda that opens a new server proxy from the factory, makes one call on its PackageManager
 * and disposes the proxy. It then hands the lambda to the base class ExecFunc, so every call is
 * tried up to numRetry times with retryInterval milliseconds between attempts. The lambda captures
 * the arguments and sends them unchanged on each attempt.
 */
using System;
using System.Collections.Generic;
using Velvenor.NetCim6.Client;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.ContentServerManagement;
using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    public class PackageManagerProxy : AbstractClient, IPackageManager
    {
        private readonly INetCimServerProxyFactory netCimProxyFactory;

        /// <summary>
        /// A numRetry below one is rejected by the base constructor before the factory null check
        /// runs.
        /// </summary>
        public PackageManagerProxy(INetCimServerProxyFactory netCimProxyFactory, int numRetry, int retryInterval)
            : base(numRetry, retryInterval)
        {
            if (netCimProxyFactory == null)
            {
                throw new ArgumentNullException("netCimProxyFactory");
            }
            this.netCimProxyFactory = netCimProxyFactory;
            
        }
    
        public int CleanupPackages()
        {
            Func<int> function = () =>
            {
                // Creating the proxy inside the lambda means a failed attempt disposes its proxy,
                // and the next attempt starts from a new one.
                using (var netCimServer = netCimProxyFactory.CreateNetCimServerProxy())
                {
                    return netCimServer.PackageManager.CleanupPackages();
                }
            };
            
            // A failed attempt is repeated in full, so the server may receive this request more
            // than once.
            return this.ExecFunc(function);
        }
        
        public string CreatePackage()
        {
            Func<string> function = () =>
            {
                using (var netCimServer = netCimProxyFactory.CreateNetCimServerProxy())
                {
                    return netCimServer.PackageManager.CreatePackage();
                }
            };
            
            return this.ExecFunc(function);
        }
        
        /// <summary>
        /// packageID is not checked here; it is forwarded as given.
        /// </summary>
        public Package GetPackage(string packageID)
        {
            Func<Package> function = () =>
            {
                using (var netCimServer = netCimProxyFactory.CreateNetCimServerProxy())
                {
                    return netCimServer.PackageManager.GetPackage(packageID);
                }
            };
            
            return this.ExecFunc(function);
        }
        
        public ResourceSummary GetPackageResourceSummary(string packageID, int revision)
        {
            Func<ResourceSummary> function = () =>
            {
                using (var netCimServer = netCimProxyFactory.CreateNetCimServerProxy())
                {
                    return netCimServer.PackageManager.GetPackageResourceSummary(packageID, revision);
                }
            };

            return this.ExecFunc(function);
        }
        
        public string GetPackageSourcePath(string packageID)
        {
            
            Func<string> function = () =>
            {
                using (var netCimServer = netCimProxyFactory.CreateNetCimServerProxy())
                {
                    return netCimServer.PackageManager.GetPackageSourcePath(packageID);
                }
            };

            return this.ExecFunc(function);
        }
        
        /// <summary>
        /// The defaults request no filter, no ordering, skip 0 and take 1000, and these values are
        /// passed to the service unchanged on every attempt.
        /// </summary>
        public ListResult<Package> ListPackages(PackageFilter filter = null, IEnumerable<OrderDefinition<PackagePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            Func<ListResult<Package>> function = () =>
            {
                using (var netCimServer = netCimProxyFactory.CreateNetCimServerProxy())
                {
                    return netCimServer.PackageManager.ListPackages(filter, orderDefinitions, skip, take);
                }
            };

            return this.ExecFunc(function);
        }
        
        /// <summary>
        /// packageIDs may be given as separate arguments or as one array; the same array goes to
        /// the service on each attempt.
        /// </summary>
        public IEnumerable<Package> UpdatePackages(params string[] packageIDs)
        {
            Func<IEnumerable<Package>> function = () =>
            {
                using (var netCimServer = netCimProxyFactory.CreateNetCimServerProxy())
                {
                    return netCimServer.PackageManager.UpdatePackages(packageIDs);
                }
            };

            return this.ExecFunc(function);
        }
    }
}
