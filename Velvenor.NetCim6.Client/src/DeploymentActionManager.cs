/*
 * Forwards deployment action operations to a wrapped service, with every call run inside
 * AbstractManager so that WCF faults and transport errors reach callers as the client's exception
 * types.
 */
using System;
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.DeploymentActionManagement;

namespace Velvenor.NetCim6.Client
{
    internal class DeploymentActionManager : AbstractManager, IDeploymentActionManager
    {
        private readonly IDeploymentActionManager manager;

        public DeploymentActionManager(IDeploymentActionManager manager)
        {
            if (manager == null)
                throw new ArgumentNullException("manager");

            this.manager = manager;
        }

        #region IDeploymentActionManager members

        /// <summary>
        /// packageID defaults to null and is passed on as given, and the returned int is the id the
        /// wrapped service reports.
        /// </summary>
        public int AddDeploymentAction(DeploymentActionAttributes attributes, string packageID = null)
        {
            return ExecuteFunction(() => this.manager.AddDeploymentAction(attributes, packageID));
        }

        public void DeleteDeploymentAction(int id)
        {
            ExecuteAction(() => this.manager.DeleteDeploymentAction(id));
        }

        public DeploymentAction GetDeploymentAction(int id)
        {
            return ExecuteFunction(() => this.manager.GetDeploymentAction(id));
        }

        public ListResult<DeploymentAction> ListDeploymentActions(DeploymentActionFilter filter = null, IEnumerable<OrderDefinition<DeploymentActionPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            return ExecuteFunction(() => this.manager.ListDeploymentActions(filter, orderDefinitions, skip, take));
        }

        /// <summary>
        /// The bool is the wrapped service's own answer, and an exception from that call is mapped
        /// rather than turned into false.
        /// </summary>
        public bool UpdateDeploymentAction(int id, DeploymentActionAttributes attributes)
        {
            return ExecuteFunction(() => this.manager.UpdateDeploymentAction(id, attributes));
        }

        #endregion
    }
}
