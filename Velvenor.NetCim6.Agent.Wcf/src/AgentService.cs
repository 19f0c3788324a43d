using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceProcess;
using log4net;
using Velvenor.NetCim6.Agent.Client;
using Velvenor.NetCim6.Agent.Common;
using Velvenor.NetCim6.Agent.Core;

namespace Velvenor.NetCim6.Agent.Wcf
{
    /// <summary>
    /// The agent's Windows service: reads the netCIM config, starts the AgentServer over the shipped scripts, and
    /// serves it at appSetting AgentAddress (content servers call Refresh there) and at the local endpoint for the
    /// tray app.
    /// </summary>
    public class AgentService : ServiceBase
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private AgentServer agentServer;

        private ServiceHost agentHost;

        private ServiceHost localHost;

        public AgentService()
        {
            ServiceName = "NetCimAgent";
        }

        /// <summary>
        /// Windows sets SYSTEMROOT; elsewhere appSetting SystemRoot (relative to the program's folder) stands for it.
        /// </summary>
        public static void SetWindowsFolder()
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["SystemRoot"] ?? "");
            foreach (var name in new[] { "SYSTEMROOT", "SystemRoot" })
            {
                if (Environment.GetEnvironmentVariable(name) == null)
                {
                    Environment.SetEnvironmentVariable(name, Path.GetFullPath(folder));
                }
            }
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                SetWindowsFolder();
                var scriptPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["ScriptPath"]);
                agentServer = new AgentServer(new ScriptEnvironment(scriptPath), NetCimConfigReader.Instance.Read());

                // Content servers call with Windows credentials, which Mono can't check: there the service takes security None.
                var agentBinding = Type.GetType("Mono.Runtime") != null ? new BasicHttpBinding(BasicHttpSecurityMode.None) : new BasicHttpBinding(BasicHttpSecurityMode.TransportCredentialOnly) { Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Windows } } };
                agentHost = Open(new WcfAgentServer(agentServer), typeof(IAgentServer), new Uri(ConfigurationManager.AppSettings["AgentAddress"]), agentBinding);
                localHost = Open(new WcfAgentServerLocal(agentServer), typeof(IAgentServerLocal), AgentProxyLocal.LocalAddress.Uri, AgentProxyLocal.CreateLocalBinding());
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
                localHost?.Close();
                agentHost?.Close();
                agentServer?.Dispose();
            }
            catch (Exception ex)
            {
                Log.Error("An error occured when stopping the service.", ex);
            }
        }

        private static ServiceHost Open(object service, Type contract, Uri address, Binding binding)
        {
            var host = new ServiceHost(service, address);
            host.AddServiceEndpoint(contract, binding, "");
            host.Open();
            return host;
        }
    }
}
