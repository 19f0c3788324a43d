/*
 * Declares a WCF service contract with one operation that takes a batch of host push
 * configurations and can report failure to callers as a WcfFaultMessage fault.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Velvenor.NetCim6.ContentServer.Common.HostPushManagement
{
    [ServiceContract]
    public interface IHostPushHandler
    {
        /// <summary>
        /// Pushes multiple HostPushConfigurations.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        void PushHosts(IEnumerable<HostPushConfiguration> hostPushConfigurations);
    }
}
