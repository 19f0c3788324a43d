/*
 * Forwards system action operations to a wrapped service, running every call inside
 * AbstractManager so WCF faults and communication errors reach callers as the client's exception
 * types while results come back unchanged.
 */
using System;
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.SystemActionManagement;

namespace Velvenor.NetCim6.Client
{
    internal class SystemActionManager : AbstractManager, ISystemActionManager
    {
        private readonly ISystemActionManager manager;

        public SystemActionManager(ISystemActionManager manager)
        {
            if (manager == null)
                throw new ArgumentNullException("manager");

            this.manager = manager;
        }

        #region ISystemActionManager members

        /// <summary>
        /// The defaults give skip 0, take 1000, and filter and ordering are forwarded even when
        /// null.
        /// </summary>
        public ListResult<SystemAction> ListSystemActions(SystemActionFilter filter = null, IEnumerable<OrderDefinition<SystemActionPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            return ExecuteFunction(() => this.manager.ListSystemActions(filter, orderDefinitions, skip, take));
        }

        public SystemAction GetSystemAction(int id)
        {
            return ExecuteFunction(() => this.manager.GetSystemAction(id));
        }

        /// <summary>
        /// The optional packageID is passed as null when omitted, and the id returned is the one
        /// the wrapped service assigns.
        /// </summary>
        public int AddSystemAction(SystemActionAttributes attributes, string packageID = null)
        {
            return ExecuteFunction(() => this.manager.AddSystemAction(attributes, packageID));
        }

        public bool UpdateSystemAction(int id, SystemActionAttributes attributes)
        {
            return ExecuteFunction(() => this.manager.UpdateSystemAction(id, attributes));
        }

        /// <summary>
        /// All ids travel in one array within a single call, and a call with no arguments sends an
        /// empty array.
        /// </summary>
        public void DeleteSystemActions(params int[] ids)
        {
            ExecuteAction(() => this.manager.DeleteSystemActions(ids));
        }

        #endregion
    }
}
