/*
 * WCF service contract for deployment sequences: paged listing, lookup by id, and adding, updating
 * and deleting one sequence at a time. Every operation declares WcfFaultMessage as its typed
 * fault.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Velvenor.NetCim6.Common.DeploymentSequenceManagement
{
    [ServiceContract(Namespace = "http://deploy.example/netcim6/server")]
    public interface IDeploymentSequenceManager
    {
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        ListResult<DeploymentSequence> ListDeploymentSequences
        (
            DeploymentSequenceFilter filter = null,
            IEnumerable<OrderDefinition<DeploymentSequencePropertyName>> orderDefinitions = null,
            int skip = 0,
            int take = 1000
        );

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        DeploymentSequence GetDeploymentSequence(int id);

        /// <summary>
        /// Unlike AddDeploymentAction, this takes no packageID.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        int AddDeploymentSequence(DeploymentSequenceAttributes attributes);

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        bool UpdateDeploymentSequence(int id, DeploymentSequenceAttributes attributes);

        /// <summary>
        /// Deletes one sequence per call.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        void DeleteDeploymentSequence(int id);   
    }
}
