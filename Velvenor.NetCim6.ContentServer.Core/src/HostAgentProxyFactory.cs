using System;
using System.ServiceModel;
using Velvenor.NetCim6.Agent.Client;
using Velvenor.NetCim6.Agent.Common;

namespace Velvenor.NetCim6.ContentServer.Core
{
    internal class HostAgentProxyFactory : IHostAgentProxyFactory
    {
        public IAgentServer CreateAgentProxy(string serverName)
        {
            // Mono can't authenticate with Windows credentials over HTTP: there the agents serve with security None.
            var binding                          = Type.GetType("Mono.Runtime") != null
                ? new BasicHttpBinding(BasicHttpSecurityMode.None)
                : new BasicHttpBinding(BasicHttpSecurityMode.TransportCredentialOnly) { Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Windows } } };
            binding.ReceiveTimeout               = TimeSpan.FromSeconds(5);
            binding.SendTimeout                  = TimeSpan.FromSeconds(5);
            binding.OpenTimeout                  = TimeSpan.FromSeconds(5);
            binding.CloseTimeout                 = TimeSpan.FromSeconds(5);

            return new AgentProxy(serverName, binding, 80);
        }
    }
}
