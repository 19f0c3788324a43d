using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.Common.HostRuntimeManagement;
using Velvenor.NetCim6.Common.LogManagement;
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Velvenor.NetCim6.Client
{
    /// <summary>
    /// default Proxy for IWcfNetCimServerPublic (warning, must be dispose when you're done)
    /// </summary>
    public class NetCimServerPublicProxy : IWcfNetCimServerPublic, IAgentRuntimeManager, IDisposable
    {
        private bool disposed = false;
        /// <summary>
        /// Factory and channel are created together in every constructor and closed together on
        /// dispose.
        /// </summary>
        private ChannelFactory<IWcfNetCimServerPublic> channelFactory = null;
        private IWcfNetCimServerPublic channel = null;
        /// <summary>
        /// Guards closing the channel and factory so two concurrent Dispose calls do not close them
        /// twice.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Constructor that allow to use an alternative NetworkCredential, see the config file for details
        /// </summary>
        /// <param name="credential"></param>
        public NetCimServerPublicProxy(NetworkCredential credential)
        {
            if (credential == null)
                throw new ArgumentNullException("credential");

            // use the "*" configuration, as in the config file, and adds the alternative network credential
            this.channelFactory = new ChannelFactory<IWcfNetCimServerPublic>("*");
            // Overrides the Windows credential of the "*" endpoint before the channel is created;
            // set after CreateChannel it would not apply to this channel.
            this.channelFactory.Credentials.Windows.ClientCredential = credential;
            this.channel = this.channelFactory.CreateChannel();
        }

        /// <summary>
        /// Constructor that uses the default endpoint from the config file
        /// </summary>
        public NetCimServerPublicProxy()
        {
            this.channelFactory = new ChannelFactory<IWcfNetCimServerPublic>("*");
            this.channel = this.channelFactory.CreateChannel();
        }

        /// <summary>
        /// Constructor that don't use the config file to create a more advanced endpoint definition
        /// </summary>
        /// <param name="serverName"></param>
        /// <param name="serverPort"></param>
        public NetCimServerPublicProxy(string serverName, int serverPort = 80)
        {
            var address = this.CreateEndpointAddress(serverName, serverPort);
            var binding = CreateBasicHttpBinding();
            // TransportCredentialOnly sends Windows credentials over plain HTTP, without transport
            // encryption.
            binding.Security.Transport.ClientCredentialType = Type.GetType("Mono.Runtime") != null ? HttpClientCredentialType.None : HttpClientCredentialType.Windows;
            this.channelFactory = new ChannelFactory<IWcfNetCimServerPublic>(binding, address);
            this.channel = this.channelFactory.CreateChannel();
        }

        #region IDisposable members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs once; a second call finds disposed set and does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    lock (this.lockObject)
                    {
                        // The channel is closed before its factory, since closing the factory also
                        // closes the channels it made.
                        if (this.channel != null)
                            NetCimServerProxy.CloseOrAbort((IClientChannel)this.channel);
                        if (this.channelFactory != null)
                            NetCimServerProxy.CloseOrAbort(this.channelFactory);
                    }

                    this.channel = null;
                    this.channelFactory = null;

                    this.disposed = true;
                }
            }
        }

        private EndpointAddress CreateEndpointAddress(string serverName, int serverPort)
        {
            // The SPN must match the service's registered identity for Windows authentication to
            // succeed with this address.
            return new EndpointAddress(
                new Uri(string.Format("http://{0}:{1}/NetCimServerPublic", serverName, serverPort)),
                EndpointIdentity.CreateSpnIdentity(string.Format("HTTP/{0}:{1}/NetCimServerPublic", serverName, serverPort))
                );
        }

        private static BasicHttpBinding CreateBasicHttpBinding()
        {
            // All size and reader quotas are raised to Int32.MaxValue so large replies are not
            // rejected by the default limits. Mono can't sign in with Windows credentials: there the
            // binding and the constructor take security None.
            return new BasicHttpBinding(Type.GetType("Mono.Runtime") != null ? BasicHttpSecurityMode.None : BasicHttpSecurityMode.TransportCredentialOnly)
            {
                MaxBufferPoolSize = Int32.MaxValue,
                MaxBufferSize = Int32.MaxValue,
                MaxReceivedMessageSize = Int32.MaxValue,
                ReaderQuotas = new System.Xml.XmlDictionaryReaderQuotas()
                {
                    MaxDepth = Int32.MaxValue,
                    MaxStringContentLength = Int32.MaxValue,
                    MaxArrayLength = Int32.MaxValue,
                    MaxBytesPerRead = Int32.MaxValue,
                    MaxNameTableCharCount = Int32.MaxValue
                }
            };
        }
        #endregion

        #region IAgentRuntimeManager properties and methods
        /// <summary>
        /// These calls go straight to the channel, so WCF exceptions reach the caller untranslated,
        /// unlike the manager classes.
        /// </summary>
        public HostBootParams GetHostBootParams(Guid biosGuid)
        {
            return ((IAgentRuntimeManager)channel).GetHostBootParams(biosGuid);
        }

        public void SetNetworkInterfaces(Guid biosGuid, IEnumerable<NetworkInterfaceAttributes> networkInterfaces)
        {
            ((IAgentRuntimeManager)channel).SetNetworkInterfaces(biosGuid, networkInterfaces);
        }

        public void AddLogEntriesByGuid(IEnumerable<LogEntryAttributes> logEntries, DateTime currentLocalTime, Guid biosGuid, string userName)
        {
            ((IAgentRuntimeManager)channel).AddLogEntriesByGuid(logEntries, currentLocalTime, biosGuid, userName);
        }
        #endregion
    }
}
