/*
 * Exposes hardware type operations by handing each one to a wrapped service through
 * AbstractManager, which keeps results as returned and converts any exception into the client's
 * exception types.
 */
using System;
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HardwareTypeManagement;

namespace Velvenor.NetCim6.Client
{
    internal class HardwareTypeManager : AbstractManager, IHardwareTypeManager
    {
        private readonly IHardwareTypeManager manager;

        public HardwareTypeManager(IHardwareTypeManager manager)
        {
            if (manager == null)
                throw new ArgumentNullException("manager");

            this.manager = manager;
        }

        #region IHardwareTypeManager members

        public int AddHardwareType(HardwareTypeAttributes attributes)
        {
            return ExecuteFunction(() => this.manager.AddHardwareType(attributes));
        }

        /// <summary>
        /// Every id given goes to the wrapped service in one array within a single call, and no ids
        /// gives an empty array.
        /// </summary>
        public void DeleteHardwareTypes(params int[] ids)
        {
            ExecuteAction(() => this.manager.DeleteHardwareTypes(ids));
        }

        public HardwareType GetHardwareType(int id)
        {
            return ExecuteFunction(() => this.manager.GetHardwareType(id));
        }

        /// <summary>
        /// With no arguments this requests skip 0, take 1000, and a caller pages by raising skip by
        /// take.
        /// </summary>
        public ListResult<HardwareType> ListHardwareTypes(HardwareTypeFilter filter = null, IEnumerable<OrderDefinition<HardwareTypePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            return ExecuteFunction(() => this.manager.ListHardwareTypes(filter, orderDefinitions, skip, take));
        }

        /// <summary>
        /// The returned bool comes from the wrapped service, and a thrown error is mapped instead
        /// of becoming false.
        /// </summary>
        public bool UpdateHardwareType(int id, HardwareTypeAttributes attributes)
        {
            return ExecuteFunction(() => this.manager.UpdateHardwareType(id, attributes));
        }

        #endregion
    }
}
