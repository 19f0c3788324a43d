using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.ServiceProcess;
using log4net;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.Common.HostRuntimeManagement;
using Velvenor.NetCim6.Common.LogManagement;
using Velvenor.NetCim6.Core;
using WindowsSignIn;

namespace Velvenor.NetCim6.Wcf
{
    public class NetCimService : ServiceBase
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly NetCimServer netCimServer;

        private WcfNetCimServerHosts hosts;

        public NetCimService()
        {
            ServiceName = "NetCimServer";

            try
            {
                netCimServer = new NetCimServer();
            }
            catch (Exception e)
            {
                Log.Error("Failed to instantiate NetCimServer.", e);
                throw;
            }
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                CallerIdentity.Install();
                netCimServer.Start();
                hosts = OpenHosts(netCimServer, new Uri(ConfigurationManager.AppSettings["BaseAddress"]));
            }
            catch (Exception ex)
            {
                Log.Error("Failed to start service.", ex);
                throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                hosts?.Close();
                netCimServer.Stop();
            }
            catch (Exception ex)
            {
                Log.Error("An error occured when stopping the service.", ex);
            }
        }

        internal static WcfNetCimServerHosts OpenHosts(NetCimServer netCimServer, Uri baseAddress)
        {
            var runtime = new CurrentCoreRuntime(netCimServer);
            var result = new WcfNetCimServerHosts(netCimServer, runtime, runtime, baseAddress);
            result.Open();
            return result;
        }

        /// <summary>
        /// Like WcfNetCimServer, takes the manager from the server's current core on every call: a limited core
        /// refuses the REST job status per call instead of failing the start, and a licence swap reaches agents too.
        /// </summary>
        private class CurrentCoreRuntime : IAgentRuntimeManager, IHostRuntimeManagerREST
        {
            private readonly NetCimServer server;

            public CurrentCoreRuntime(NetCimServer server)
            {
                this.server = server;
            }

            public HostBootParams GetHostBootParams(Guid biosGuid) => server.AccessToAllAgentRuntimeManager.GetHostBootParams(biosGuid);

            public void SetNetworkInterfaces(Guid biosGuid, IEnumerable<NetworkInterfaceAttributes> networkInterfaces) =>
                server.AccessToAllAgentRuntimeManager.SetNetworkInterfaces(biosGuid, networkInterfaces);

            public void AddLogEntriesByGuid(IEnumerable<LogEntryAttributes> logEntries, DateTime currentLocalTime, Guid biosGuid, string userName) =>
                server.AccessToAllAgentRuntimeManager.AddLogEntriesByGuid(logEntries, currentLocalTime, biosGuid, userName);

            public JobStatus? GetJobStatus(string biosGuid) => server.HostRuntimeManagerREST.GetJobStatus(biosGuid);
        }
    }
}
