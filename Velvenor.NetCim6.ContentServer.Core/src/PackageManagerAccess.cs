/*
 * Fetches the resource summary of one package revision from the server through a short-lived
 * NetCimServerProxy. Unlike DistributedPackageManagerAccess, it logs a failure and then rethrows
 * it, so the caller has to handle the exception.
 */
using System;
using System.Reflection;
using cscore = Velvenor.NetCim6.ContentServer.Core;
using log4net;
using Velvenor.NetCim6.Client;
using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.ContentServer.Core
{
    public class PackageManagerAccess : cscore.IPackageManagerAccess
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public PackageManagerAccess()
        {
        }

        public ResourceSummary GetPackageResourceSummary(string packageID, int revision)
        {
            try
            {
                using (NetCimServerProxy proxy = new NetCimServerProxy())
                {
                    return proxy.PackageManager.GetPackageResourceSummary(packageID, revision);
                }
            }
            catch (Exception e)
            {
                Log.Error("GetPackageResourceSummary failed", e);
                throw;
            }
        }
    }
}
