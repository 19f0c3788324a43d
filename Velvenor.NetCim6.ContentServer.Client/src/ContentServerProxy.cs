/*
 * Wraps a single WCF channel to the content server so callers see one object that also implements
 * IContentServer and IHostPushHandler. Each constructor builds a ChannelFactory, either from the
 * configured client endpoint or from a basic HTTP binding at a built address, optionally sets
 * Windows credentials, and creates the one channel kept for the object's life. Refresh and
 * PushHosts forward to that channel through ExecuteAction, which rethrows every failure as
 * ContentServerException. Dispose closes or aborts the channel, then the factory, under a lock and
 * drops both references.
 */
using Velvenor.NetCim6.ContentServer.Common;
using Velvenor.NetCim6.ContentServer.Common.HostPushManagement;
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Security;

namespace Velvenor.NetCim6.ContentServer.Client
{
    public class ContentServerProxy : IContentServer, IHostPushHandler, IDisposable
    {
        /// <summary>
        /// Set only by Dispose(true), so a repeated Dispose(true) does nothing and Dispose(false)
        /// never marks the object disposed.
        /// </summary>
        private bool disposed;
        private ChannelFactory<IContentServer> channelFactory;
        private IContentServer channel;
        /// <summary>
        /// Taken only by Dispose; the forwarding calls run without it.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Создает прокси сервера содержимого для локального подключения
        /// </summary>
        /// <param name="credential">Учетная запись для подключения</param>
        public ContentServerProxy(NetworkCredential credential)
        {
            if (credential is null) throw new ArgumentNullException(nameof(credential));

            // The "*" name picks the client endpoint for IContentServer from application
            // configuration rather than a named one.
            channelFactory = new ChannelFactory<IContentServer>("*");
            // The credential is placed on the factory before CreateChannel, which opens the
            // factory and freezes its credentials.
            channelFactory.Credentials.Windows.ClientCredential = credential;
            channel = channelFactory.CreateChannel();
        }

        /// <summary>
        /// Создает прокси сервера содержимого для локального подключения
        /// </summary>
        public ContentServerProxy()
        {
            channelFactory = new ChannelFactory<IContentServer>("*");
            channel = channelFactory.CreateChannel();
        }

        /// <summary>
        /// Создает прокси сервера содержимого для подключения по http с windows-аутентификацией
        /// </summary>
        /// <param name="serverName">Имя сервера</param>
        /// <param name="serverPort">Порт сервера</param>
        public ContentServerProxy(string serverName, int serverPort = 80)
        {
            string uri = CreateHttpUri(serverName, serverPort);
            var endpointAddress = new EndpointAddress(uri);

            BasicHttpBinding httpBinding = CreateBasicHttpBinding();

            // No ClientCredential is set here, so the factory's default Windows credential is used
            // with the Windows transport setting.
            channelFactory = new ChannelFactory<IContentServer>(httpBinding, endpointAddress);
            channel = channelFactory.CreateChannel();
        }

        /// <summary>
        /// Создает прокси сервера содержимого для подключения по http с использованием учетной записи
        /// </summary>
        /// <param name="credential">Учетная запись для подключения</param>
        /// <param name="serverName">Имя сервера</param>
        /// <param name="serverPort">Порт сервера</param>
        public ContentServerProxy(NetworkCredential credential, string serverName, int serverPort = 80)
        {
            if (credential is null) throw new ArgumentNullException(nameof(credential));

            string uri = CreateHttpUri(serverName, serverPort);
            var endpointAddress = new EndpointAddress(uri);

            BasicHttpBinding httpBinding = CreateBasicHttpBinding();

            channelFactory = new ChannelFactory<IContentServer>(httpBinding, endpointAddress);
            channelFactory.Credentials.Windows.ClientCredential = credential;
            channel = channelFactory.CreateChannel();
        }

        public void PushHosts(IEnumerable<HostPushConfiguration> hostPushConfigurations)
        {
            // The channel is typed as IContentServer, so it is cast to reach PushHosts; an
            // exception from the cast or the call is translated by ExecuteAction like any other.
            Action action = () => ((IHostPushHandler)channel).PushHosts(hostPushConfigurations);
            ExecuteAction(action);
        }

        public void Refresh()
        {
            Action action = () => channel.Refresh();
            ExecuteAction(action);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called with false it changes nothing, leaving the channel and factory open.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // The channel is closed, or aborted if faulted, before the factory that created
                    // it, and both happen under the lock.
                    lock (lockObject)
                    {
                        var communicationObject = (ICommunicationObject)channel;
                        // A faulted WCF channel throws on Close, so it is aborted instead; the
                        // null checks cover a channel that was never assigned.
                        if (communicationObject?.State == CommunicationState.Faulted) communicationObject.Abort();
                        else communicationObject?.Close();
                        channelFactory?.Close();
                    }

                    // After this, forwarding calls hit a null channel, and the resulting
                    // NullReferenceException surfaces as a ContentServerException with code
                    // "UnknownError".
                    channel = null;
                    channelFactory = null;
                    disposed = true;
                }
            }
        }

        private static string CreateHttpUri(string serverName, int serverPort) => 
            $"http://{serverName}:{serverPort}/ContentServer";

        /// <summary>
        /// Builds the binding shared by both HTTP constructors; under Mono it carries no security,
        /// elsewhere Windows authentication over plain HTTP.
        /// </summary>
        private static BasicHttpBinding CreateBasicHttpBinding()
        {
            // Mono can't authenticate with Windows credentials over HTTP: there the content servers serve with
            // security None.
            var httpBinding = Type.GetType("Mono.Runtime") != null
                ? new BasicHttpBinding(BasicHttpSecurityMode.None)
                : new BasicHttpBinding(BasicHttpSecurityMode.TransportCredentialOnly) { Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Windows } } };
            // Every size and reader quota is raised to int.MaxValue so large messages are not
            // rejected by the binding's much smaller defaults.
            httpBinding.MaxBufferPoolSize = int.MaxValue;
            httpBinding.MaxBufferSize = int.MaxValue;
            httpBinding.MaxReceivedMessageSize = int.MaxValue;
            httpBinding.ReaderQuotas.MaxDepth = int.MaxValue;
            httpBinding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            httpBinding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            httpBinding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            httpBinding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
            return httpBinding;
        }

        /// <summary>
        /// Same translation as ExecuteAction, but for calls that return a value, which is passed
        /// through unchanged on success.
        /// </summary>
        private static T ExecuteFunction<T>(Func<T> function)
        {
            try
            {
                return function.Invoke();
            }
            catch (FaultException<WcfFaultMessage> faultException)
            {
                // Server-side faults keep the server's own error code and message; the other
                // branches use the exception type name as the code and keep the original as inner
                // exception.
                throw new ContentServerException(faultException.Detail.ErrorCode, faultException.Detail.Message);
            }
            catch (SecurityAccessDeniedException securityAccessDeniedException)
            {
                throw new ContentServerException("SecurityAccessDeniedException", securityAccessDeniedException);
            }
            catch (SecurityNegotiationException securityNegotiationException)
            {
                throw new ContentServerException("SecurityNegotiationException", securityNegotiationException);
            }
            catch (CommunicationException communicationException)
            {
                throw new ContentServerException("CommunicationException", communicationException);
            }
            catch (Exception exception)
            {
                // Catches everything else, so no exception other than ContentServerException
                // leaves this method.
                throw new ContentServerException("UnknownError", exception);
            }
        }

        /// <summary>
        /// Every public call funnels through here, so callers only ever need to handle
        /// ContentServerException.
        /// </summary>
        private static void ExecuteAction(Action action)
        {
            try
            {
                action();
            }
            catch (FaultException<WcfFaultMessage> faultException)
            {
                throw new ContentServerException(faultException.Detail.ErrorCode, faultException.Detail.Message);
            }
            catch (SecurityAccessDeniedException securityAccessDeniedException)
            {
                throw new ContentServerException("SecurityAccessDeniedException", securityAccessDeniedException);
            }
            catch (SecurityNegotiationException securityNegotiationException)
            {
                throw new ContentServerException("SecurityNegotiationException", securityNegotiationException);
            }
            catch (CommunicationException communicationException)
            {
                throw new ContentServerException("CommunicationException", communicationException);
            }
            catch (Exception exception)
            {
                throw new ContentServerException("UnknownError", exception);
            }
        }
    }
}
