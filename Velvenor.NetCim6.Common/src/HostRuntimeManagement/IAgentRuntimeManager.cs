/*
 * WCF service contract whose calls are keyed by a host's BIOS GUID. They fetch boot parameters,
 * report network interfaces, and send log entries along with the caller's local time and user
 * name.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.ServiceModel;

namespace Velvenor.NetCim6.Common.HostRuntimeManagement
{
    [ServiceContract(Namespace = "http://deploy.example/netcim6/server")]
    public interface IAgentRuntimeManager
    {
        /// <summary>
        /// The Obsolete attribute makes any call compiled against this interface raise a warning
        /// that points to IHostRuntimeManagerREST.GetJobStatus.
        /// </summary>
        [Obsolete("GetHostBootParams is deprecated, please use IHostRuntimeManagerREST.GetJobStatus instead.")]
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        Common.HostRuntimeManagement.HostBootParams GetHostBootParams(Guid biosGuid);

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        void SetNetworkInterfaces(Guid biosGuid, IEnumerable<HostManagement.NetworkInterfaceAttributes> networkInterfaces);

        /// <summary>
        /// currentLocalTime travels with the batch, so the receiver gets the sender's clock
        /// alongside the entries.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        void AddLogEntriesByGuid(IEnumerable<LogManagement.LogEntryAttributes> logEntries, DateTime currentLocalTime, Guid biosGuid, string userName);
    }
}
