/*
 * Exposes a wrapped IContentServer as a WCF service with one shared instance that serves calls
 * concurrently. Each operation is forwarded to the wrapped server inside ExecuteAction or
 * ExecuteFunction, which turn exceptions into a typed WcfFaultMessage fault. A
 * ContentServerException keeps its own details in the fault, while any other exception becomes an
 * "UnknownError" fault carrying only its message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Velvenor.NetCim6.ContentServer.Common;
using Velvenor.NetCim6.ContentServer.Common.HostPushManagement;

namespace Velvenor.NetCim6.ContentServer.Wcf
{
    /// <summary>
    /// 多线程
    /// 单实例
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class WcfContentServer : IContentServer, IHostPushHandler
    {
        /// <summary>
        /// All concurrent calls share this server, because the service runs as one instance with
        /// multiple concurrency.
        /// </summary>
        private readonly IContentServer contentServer;
        public WcfContentServer(IContentServer contentServer)
        {
            if (contentServer == null)
            {
                throw new System.ArgumentNullException("contentServer");
            }
            this.contentServer = contentServer;
        }

        static T ExecuteFunction<T>(Func<T> function)
        {
            try
            {
                return function();
            }
            catch (ContentServerException ex)
            {
                // This is caught before the general handler, so content-server errors reach the
                // client with their own details.
                throw new FaultException<WcfFaultMessage>(new WcfFaultMessage(ex));
            }
            catch (Exception ex)
            {
                throw new FaultException<WcfFaultMessage>(new WcfFaultMessage("UnknownError", ex.Message));
            }
        }

        static void ExecuteAction(Action action)
        {
            try
            {
                action();
            }
            catch (ContentServerException ex)
            {
                throw new FaultException<WcfFaultMessage>(new WcfFaultMessage(ex));
            }
            catch (Exception ex)
            {
                throw new FaultException<WcfFaultMessage>(new WcfFaultMessage("UnknownError", ex.Message));
            }
        }

        public void Refresh()
        {
            ExecuteAction(() =>
            {
                contentServer.Refresh();
            });
        }

        public void PushHosts(IEnumerable<HostPushConfiguration> hostPushConfigurations)
        {
            // If the wrapped server does not implement IHostPushHandler, the cast throws and the
            // client receives an UnknownError fault.
            ExecuteAction(() =>
            {
                ((IHostPushHandler)contentServer).PushHosts(hostPushConfigurations);
            });
        }
    }
}
