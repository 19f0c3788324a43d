using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Velvenor.NetCim6.Agent.Common;

namespace Velvenor.NetCim6.Agent.Client
{
    /// <summary>
    /// Proxy class of AgentLocal interface.
    /// </summary>    
    public class AgentProxyLocal : AgentProxyBase, IAgentServerLocal, IDisposable
    {
        private bool disposed;

        private ChannelFactory<IAgentServerLocal> channelFactory;
        private IAgentServerLocal channel;

        private readonly object lockObject = new object();

        /// <summary>
        /// The agent's local endpoint, which its host listens on and this proxy calls: a named pipe
        /// on localhost, so only an agent on the same machine is reached. Mono has no named pipes:
        /// there it is HTTP on the loopback address, at the port of appSetting AgentLocalPort, whose host compares
        /// host names exactly and so answers on that address only.
        /// </summary>
        public static readonly EndpointAddress LocalAddress = Type.GetType("Mono.Runtime") != null
            ? new EndpointAddress("http://127.0.0.1:" + ConfigurationManager.AppSettings["AgentLocalPort"] + "/NetCimAgentLocal")
            : new EndpointAddress(@"net.pipe://localhost/NetCimAgentLocal");

        public static Binding CreateLocalBinding()
        {
            return Type.GetType("Mono.Runtime") != null ? new BasicHttpBinding(BasicHttpSecurityMode.None) { HostNameComparisonMode = HostNameComparisonMode.Exact } : (Binding)new NetNamedPipeBinding();
        }

        public AgentProxyLocal()
        {
            var endpointAddress = LocalAddress;
            var binding = CreateLocalBinding();

            channelFactory = new ChannelFactory<IAgentServerLocal>(binding, endpointAddress);
            channel = channelFactory.CreateChannel();
        }

        /// <summary>
        /// Release the resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public NetCimConfig GetNetCimConfig()
        {
            // Failures surface as AgentException through ExecuteFunction.
            return ExecuteFunction(() => channel.GetNetCimConfig());
        }

        public void RestartAndRecoverCurrentOsdSequence()
        {
            ExecuteAction(
                delegate
                {
                    channel.RestartAndRecoverCurrentOsdSequence();
                });            
        }

        /// <summary>
        /// Same rules as the remote proxy: repeated calls do nothing, Dispose(false) releases
        /// nothing, and the channel closes before its factory.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    lock (lockObject)
                    {
                        if (channel != null)
                            AgentProxy.CloseOrAbort((IClientChannel)channel);

                        if (channelFactory != null)
                            channelFactory.Close();
                    }

                    channel = null;
                    channelFactory = null;

                    disposed = true;
                }
            }
        }
    }
}
