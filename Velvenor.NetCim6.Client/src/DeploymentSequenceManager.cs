/*
 * Passes deployment sequence operations straight to a wrapped service, and each passes through
 * AbstractManager, which replaces WCF faults and communication errors with the client's exception
 * types while returning results unchanged.
 */
using System;
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.DeploymentSequenceManagement;

namespace Velvenor.NetCim6.Client
{
    internal class DeploymentSequenceManager : AbstractManager, IDeploymentSequenceManager
    {
        private readonly IDeploymentSequenceManager manager;

        public DeploymentSequenceManager(IDeploymentSequenceManager manager)
        {
            if (manager == null)
                throw new ArgumentNullException("manager");

            this.manager = manager;
        }

        #region IDeploymentSequenceManager members

        /// <summary>
        /// Unlike the action and driver collection adds, this takes no packageID, so only the
        /// attributes reach the wrapped service.
        /// </summary>
        public int AddDeploymentSequence(DeploymentSequenceAttributes attributes)
        {
            return ExecuteFunction(() => this.manager.AddDeploymentSequence(attributes));
        }

        public void DeleteDeploymentSequence(int id)
        {
            // A single id is deleted per call, and any failure surfaces as a mapped exception
            // because nothing is returned.
            ExecuteAction(() => this.manager.DeleteDeploymentSequence(id));
        }

        public DeploymentSequence GetDeploymentSequence(int id)
        {
            return ExecuteFunction(() => this.manager.GetDeploymentSequence(id));
        }

        /// <summary>
        /// The defaults give skip 0, take 1000, and a null filter and null ordering are forwarded
        /// without substitution.
        /// </summary>
        public ListResult<DeploymentSequence> ListDeploymentSequences(DeploymentSequenceFilter filter = null, IEnumerable<OrderDefinition<DeploymentSequencePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            return ExecuteFunction(() => this.manager.ListDeploymentSequences(filter, orderDefinitions, skip, take));
        }

        public bool UpdateDeploymentSequence(int id, DeploymentSequenceAttributes attributes)
        {
            return ExecuteFunction(() => this.manager.UpdateDeploymentSequence(id, attributes));
        }

        #endregion
    }
}
