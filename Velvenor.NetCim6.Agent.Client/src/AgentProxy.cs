/*
 * Gives callers a WCF client for the agent's IAgentServer contract. Each constructor builds a
 * ChannelFactory, either from the endpoint in configuration ("*") or from an http address made
 * from a server name and port, optionally with Windows credentials, and then creates the one
 * channel that calls go through. Refresh runs inside ExecuteAction from the base class, so WCF
 * failures reach callers as AgentException. Dispose closes the channel, then its factory, and
 * clears both; a call made after that reaches a null channel and is reported as an UnknownError
 * AgentException.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Velvenor.NetCim6.Agent.Common;

namespace Velvenor.NetCim6.Agent.Client
{
    /// <summary>
    /// Proxy class of IAgentServer interface.
    /// </summary>
    public class AgentProxy : AgentProxyBase, IAgentServer, IDisposable
    {
        /// <summary>
        /// Set only once resources are released, so a repeated Dispose(true) does nothing.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Owns the channel below; both are closed and cleared together in Dispose.
        /// </summary>
        private ChannelFactory<IAgentServer> channelFactory;
        private IAgentServer channel;

        /// <summary>
        /// Serializes closing the channel and the factory in Dispose.
        /// </summary>
        private readonly object lockObject = new object();

        public AgentProxy(NetworkCredential credential)
        {
            if (credential == null)
                throw new ArgumentNullException("credential");

            // "*" makes the factory take the endpoint that configuration defines for IAgentServer.
            channelFactory = new ChannelFactory<IAgentServer>("*");
            // Set before CreateChannel, which opens the factory; once it is open its credentials
            // can no longer be changed.
            channelFactory.Credentials.Windows.ClientCredential = credential;
            channel = channelFactory.CreateChannel();
        }

        /// <summary>
        /// Address, binding and credentials all come from configuration.
        /// </summary>
        public AgentProxy()
        {
            channelFactory = new ChannelFactory<IAgentServer>("*");
            channel = channelFactory.CreateChannel();
        }

        /// <summary>
        /// The caller's binding is used as given, so its security and message size limits apply
        /// instead of those from CreateBasicHttpBinding.
        /// </summary>
        public AgentProxy(string serverName, BasicHttpBinding binding, int serverPort = 80)
        {
            EndpointAddress endpointAddress = new EndpointAddress(CreateHttpUri(serverName, serverPort));

            channelFactory = new ChannelFactory<IAgentServer>(binding, endpointAddress);
            channel = channelFactory.CreateChannel();
        }

        public AgentProxy(string serverName, int serverPort = 80)
        {
            EndpointAddress endpointAddress = new EndpointAddress(CreateHttpUri(serverName, serverPort));
            BasicHttpBinding binding = CreateBasicHttpBinding();

            channelFactory = new ChannelFactory<IAgentServer>(binding, endpointAddress);
            channel = channelFactory.CreateChannel();
        }

        /// <summary>
        /// Same address and binding as the constructor above, but authenticates with the given
        /// Windows credential.
        /// </summary>
        public AgentProxy(NetworkCredential credential,  string serverName, int serverPort = 80)
        {
            if (credential == null)
                throw new ArgumentNullException("credential");

            EndpointAddress endpointAddress = new EndpointAddress(CreateHttpUri(serverName, serverPort));
            BasicHttpBinding binding = CreateBasicHttpBinding();

            channelFactory = new ChannelFactory<IAgentServer>(binding, endpointAddress);
            channelFactory.Credentials.Windows.ClientCredential = credential;
            channel = channelFactory.CreateChannel();
        }
        
        public void Refresh()
        {
            ExecuteAction(
                delegate
                {
                    channel.Refresh();
                });            
        }

        /// <summary>
        /// Release the resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false nothing is released and disposed stays false.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    lock (lockObject)
                    {
                        // The channel is closed before its factory, so a faulted channel is
                        // aborted on its own rather than through the factory's close.
                        if (channel != null)
                            CloseOrAbort((IClientChannel)channel);

                        if (channelFactory != null)
                            CloseOrAbort(channelFactory);
                    }

                    // Cleared even if nothing was open, so later calls cannot reach a closed
                    // channel.
                    channel = null;
                    channelFactory = null;

                    disposed = true;
                }
            }
        }

        /// <summary>
        /// A faulted channel or factory throws on Close, so it is aborted instead.
        /// </summary>
        internal static void CloseOrAbort(ICommunicationObject communicationObject)
        {
            if (communicationObject.State == CommunicationState.Faulted)
                communicationObject.Abort();
            else
                communicationObject.Close();
        }

        private static string CreateHttpUri(string serverName, int serverPort)
        {
            return string.Format("http://{0}:{1}/Agent", serverName, serverPort);
        }

        private static BasicHttpBinding CreateBasicHttpBinding()
        {
            // TransportCredentialOnly authenticates with Windows credentials at the HTTP layer
            // without TLS, which fits the http scheme; Mono can't sign in with them, so there the
            // binding takes security None. The Int32.MaxValue limits replace the 65536-byte default
            // so large replies are not rejected.
            return new BasicHttpBinding(Type.GetType("Mono.Runtime") != null ? BasicHttpSecurityMode.None : BasicHttpSecurityMode.TransportCredentialOnly)
                       {
                           Security =
                               {
                                   Transport =
                                       {
                                           ClientCredentialType =
                                               Type.GetType("Mono.Runtime") != null ? HttpClientCredentialType.None : HttpClientCredentialType.Windows
                                       }
                               },
                            MaxReceivedMessageSize = Int32.MaxValue, 
                            MaxBufferPoolSize = Int32.MaxValue,
                            MaxBufferSize = Int32.MaxValue
                       };
        }
    }    
}
