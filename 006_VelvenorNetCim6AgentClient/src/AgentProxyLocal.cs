using System;
using System.ServiceModel;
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

        public AgentProxyLocal()
        {
            // A named pipe on localhost, so this proxy reaches only an agent on the same machine,
            // and only if the agent listens on exactly this address.
            var endpointAddress = new EndpointAddress(@"net.pipe://localhost/NetCimAgentLocal");
            var binding = new NetNamedPipeBinding();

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
                            ((IClientChannel)channel).Close();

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
