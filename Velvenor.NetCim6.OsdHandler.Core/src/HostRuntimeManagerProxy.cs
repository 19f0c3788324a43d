/*
 * Exposes the host runtime service through retrying calls. Each method wraps a single remote call
 * in a lambda that creates a server proxy from the factory, calls it and disposes it, so a retry
 * gets a fresh proxy instead of reusing a failed one. Most methods go through the base class
 * count-based retry with the constructor's settings; GetHostBootParams calls once without retry,
 * and GetJobStatus uses the REST proxy with a time-bounded retry.
 */
using System;
using System.Collections.Generic;
using Velvenor.NetCim6.Client;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.ContentServerManagement;
using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.Common.HostRuntimeManagement;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    public class HostRuntimeManagerProxy : AbstractClient, IHostRuntimeManagerEx, IHostRuntimeManager, IHostRuntimeManagerREST
    {
        private readonly INetCimServerProxyFactory netCimProxyFactory;

        /// <summary>
        /// The base constructor runs first, so a numRetry below one throws ArgumentException before
        /// the factory null check.
        /// </summary>
        public HostRuntimeManagerProxy(INetCimServerProxyFactory netCimProxyFactory, int numRetry, int retryInterval)
            :
            base(numRetry, retryInterval)
        {
            if (netCimProxyFactory == null)
            {
                throw new ArgumentNullException("netCimProxyFactory");
            }
            this.netCimProxyFactory = netCimProxyFactory;
        }

        public void CompleteHostJob(int hostID, HostJobState hostJobState)
        {
            // Exec gives back nothing, so success only means that no exception escaped within
            // numRetry attempts.
            Action action = () =>
            {
                using (var netCimServer = netCimProxyFactory.CreateNetCimServerProxy())
                {
                    netCimServer.HostRuntimeManager.CompleteHostJob(hostID, hostJobState);
                }
            };
            this.Exec(action);
        }
        
        /// <summary>
        /// Not wrapped in Exec or ExecFunc, so there is one attempt and any exception goes straight
        /// to the caller.
        /// </summary>
        public HostBootParams GetHostBootParams(Guid biosGuid)
        {
            using (var netCimServer = netCimProxyFactory.CreateNetCimServerProxy())
            {
                return netCimServer.HostRuntimeManager.GetHostBootParams(biosGuid);
            }
        }

        public HostJobData GetHostJobData(Guid biosGuid)
        {
            Func<HostJobData> function = () =>
            {
                using (var netCimServer = netCimProxyFactory.CreateNetCimServerProxy())
                {
                    return netCimServer.HostRuntimeManager.GetHostJobData(biosGuid);
                }
            };
            
            // Returns the first successful result; if every attempt fails, the last exception
            // propagates.
            return this.ExecFunc(function);
        }
        
        public ICollection<ContentServer> ListAvailableContentServers(int hostID, string packageID, int revision)
        {
            Func<ICollection<ContentServer>> function = () =>
            {
                using (var netCimServer = netCimProxyFactory.CreateNetCimServerProxy())
                {
                    return netCimServer.HostRuntimeManager.ListAvailableContentServers(hostID, packageID, revision);
                }
            };

            return this.ExecFunc(function);
        }
        
        public ContentServerPackageMap GetContentServerPackageMap(Guid biosGuid, params PackageReference[] packageReferences)
        {
            Func<ContentServerPackageMap> function = () =>
            {
                using (var netCimServer = netCimProxyFactory.CreateNetCimServerProxy())
                {
                    return netCimServer.HostRuntimeManager.GetContentServerPackageMap(biosGuid, packageReferences);
                }
            };

            return this.ExecFunc(function);
        }

        public HostJobState? GetHostJobState(int hostJobID)
        {
            Func<HostJobState?> function = () =>
            {
                using (var netCimServer = netCimProxyFactory.CreateNetCimServerProxy())
                {
                    return netCimServer.HostRuntimeManager.GetHostJobState(hostJobID);
                }
            };

            return this.ExecFunc(function);
        }

        public JobStatus? GetJobStatus(string biosGuid)
        {
            Func<JobStatus?> function = () =>
            {
                using (var netCimRestServer = netCimProxyFactory.CreateNetCimServerRESTProxy())
                {
                    return netCimRestServer.GetJobStatus(biosGuid);
                }
            };

            // Retries every 300 ms for at most 1500 ms. Example: with calls that fail instantly,
            // attempts start near 0, 300, 600, 900 and 1200 ms, then the sleep reaches the
            // deadline and the last exception is rethrown.
            return this.ExecFunc(function, 300, new TimeSpan(0, 0, 0, 0, 1500));
        }
    }
}
