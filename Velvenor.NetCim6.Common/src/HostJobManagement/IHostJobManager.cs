/*
 * WCF service contract for host jobs. It pages through jobs, creates deployment and rapid recovery
 * jobs from config objects, cancels jobs, wakes and probes hosts, and returns a summary state.
 * Every operation declares WcfFaultMessage as its typed fault.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System.ServiceModel;

namespace Velvenor.NetCim6.Common.HostJobManagement
{
    [ServiceContract(Namespace = "http://deploy.example/netcim6/server")]
    public interface IHostJobManager
    {
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        ListResult<HostJob> ListHostJobs
        (
            HostJobFilter filter = null,
            IEnumerable<OrderDefinition<HostJobPropertyName>> orderDefinitions = null,
            int skip = 0,
            int take = 1000
        );

        /// <summary>
        /// Returns void, so no job id comes back from this call; the same holds for
        /// CreateRapidRecoveryJob.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        void CreateDeploymentJob(DeploymentJobConfig jobConfig);

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        void CreateRapidRecoveryJob(RapidRecoveryJobConfig jobConfig);

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        void CancelHostJobs(IEnumerable<int> ids);

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        void WakeUpHosts(IEnumerable<int> ids);

        /// <summary>
        /// Returns one bool per id, keyed by that id, from a single round trip.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        IDictionary<int, bool> CheckHostsOnline(IEnumerable<int> ids);

        /// <summary>
        /// Takes no arguments and returns a JobSummaryState.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        JobSummaryState GetJobSummaryState();
    }
}
