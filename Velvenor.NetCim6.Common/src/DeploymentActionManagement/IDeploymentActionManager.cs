/*
 * WCF service contract for deployment actions: paged listing ordered by
 * DeploymentActionPropertyName, lookup by id, and adding, updating and deleting one action at a
 * time. Every operation declares WcfFaultMessage as its typed fault.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Velvenor.NetCim6.Common.DeploymentActionManagement
{
    [ServiceContract(Namespace = "http://deploy.example/netcim6/server")]
    public interface IDeploymentActionManager
    {
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        ListResult<DeploymentAction> ListDeploymentActions
        (
            DeploymentActionFilter filter = null,
            IEnumerable<OrderDefinition<DeploymentActionPropertyName>> orderDefinitions = null,
            int skip = 0,
            int take = 1000
        );

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        DeploymentAction GetDeploymentAction(int id);

        /// <summary>
        /// packageID is an optional string that stays null unless the caller supplies it.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        int AddDeploymentAction(DeploymentActionAttributes attributes, string packageID = null);

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        bool UpdateDeploymentAction(int id, DeploymentActionAttributes attributes);

        /// <summary>
        /// Takes a single id, not a params array.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        void DeleteDeploymentAction(int id);   
    }
}
