namespace Velvenor.NetCim6.Agent.Core
{
    using System;
    using System.Configuration;
    using System.Reflection;
    using System.ServiceModel;
    using System.ServiceModel.Configuration;

    using log4net;

    using Velvenor.NetCim6.Client;
    using Velvenor.NetCim6.Common;
    using Velvenor.NetCim6.Common.HostRuntimeManagement;

    public class ProxyFactory : IProxyFactory
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string netCimServerName;

        private int netCimServerPort;

        public ProxyFactory()
        {
            // reading of netCimServerName and netCimServerPort is done on first call of CreateHostRuntimeMangerProxy.
            netCimServerName = null;
            netCimServerPort = 0;
        }

        /// <summary>
        /// Each call returns a new proxy. No state is cached for this one.
        /// </summary>
        public IAgentRuntimeManager CreateAgentRuntimeManagerProxy()
        {
            lock (this)
            {
                return new NetCimServerPublicProxy();
            }
        }

        public IHostRuntimeManagerREST CreateHostRuntimeMangerProxy()
        {
            lock (this)
            {
                // A null name means not yet read. A failed read leaves it null, so every later
                // call retries and throws again until the config is readable.
                if (netCimServerName == null)
                {
                    // Read netCimServerName and netCimServerPort only on first call
                    string serverName;
                    int serverPort;
                    bool read = ReadNetCimServerConnectionConfig(out serverName, out serverPort);
                    if (read)
                    {
                        // read values are ok
                        netCimServerName = serverName;
                        netCimServerPort = serverPort;
                    }
                    else
                    {
                        // error while reading values
                        throw new Exception("Error while reading NetCimServer connection config");
                    }
                }

                return new NetCimServerRESTProxy(netCimServerName, netCimServerPort);
            }
        }

        private bool ReadNetCimServerConnectionConfig(out string hostName, out int port)
        {
            hostName = string.Empty;
            port = 0;

            try
            {
                Log.Debug("Read NetCimServer connection config");

                var section = ConfigurationManager.GetSection("system.serviceModel/client") as ClientSection;

                // The default collection of the client section holds its endpoint elements.
                var endpoints = section.ElementInformation.Properties[string.Empty]
                    .Value as ChannelEndpointElementCollection;

                foreach (ChannelEndpointElement endpoint in endpoints)
                {
                    if (endpoint.Contract.EndsWith(typeof(IWcfNetCimServerPublic).Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        hostName = endpoint.Address.Host;
                        port = endpoint.Address.Port;
                        Log.DebugFormat("Read NetCimServer connection config completed successfully, HostName='{0}' Port='{1}'", hostName, port);
                        return true;
                    }
                }

                Log.Error("No NetCimServer connection config found");
                return false;

            }
            catch (Exception exception)
            {
                Log.Error("Read NetCimServer connection config failed", exception);
            }

            return false;
        }
    }
}
