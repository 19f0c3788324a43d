/*
 * Two WCF contracts for host-side calls at runtime. IHostRuntimeManager looks up boot parameters
 * and job data by BIOS GUID, reads a job's state, completes a job and maps package references to
 * content servers. IHostRuntimeManagerREST exposes job status as an HTTP GET that returns JSON.
 * Both declare WcfFaultMessage as the typed fault.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.ServiceModel;

namespace Velvenor.NetCim6.Common.HostRuntimeManagement
{
    [ServiceContract(Namespace = "http://deploy.example/netcim6/server")]
    public interface IHostRuntimeManager
    {
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        Common.HostRuntimeManagement.HostBootParams GetHostBootParams(Guid biosGuid);

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        HostJobData GetHostJobData(Guid biosGuid);

        /// <summary>
        /// Returns a nullable HostJobState, so callers must handle null.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        HostJobManagement.HostJobState? GetHostJobState(int hostJobID);

        /// <summary>
        /// Keyed by hostID rather than a job id, together with the state to record.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        void CompleteHostJob(int hostID, HostJobManagement.HostJobState hostJobState);

        /// <summary>
        /// The Obsolete attribute makes compiled calls warn and point to
        /// GetContentServerPackageMap.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        [Obsolete("ListAvailableContentServers is deprecated, please use GetContentServerPackageMap instead.")]
        ICollection<ContentServerManagement.ContentServer> ListAvailableContentServers(int hostID, string packageID, int revision);

        /// <summary>
        /// params lets callers list package references inline; passing none sends an empty array.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        ContentServerPackageMap GetContentServerPackageMap(Guid biosGuid, params PackageReference[] packageReferences);
    }

    [ServiceContract(Namespace = "http://deploy.example/netcim6/server")]
    public interface IHostRuntimeManagerREST
    {
        /// <summary>
        /// WebGet maps GET requests for GetJobStatus/{biosGuid} onto this method and binds the path
        /// segment to the string biosGuid, so the GUID arrives as text. The nullable result is
        /// written as JSON.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        [System.ServiceModel.Web.WebGet(UriTemplate = "GetJobStatus/{biosGuid}", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        JobStatus? GetJobStatus(string biosGuid);
    }
}
