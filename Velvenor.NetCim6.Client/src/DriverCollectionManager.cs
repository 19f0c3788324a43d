/*
 * Passes driver collection operations to a wrapped service inside AbstractManager's exception
 * mapping, so a WCF fault becomes the exception its detail describes and other transport or
 * security errors become the client's own types.
 */
using System;
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.DriverCollectionManagement;

namespace Velvenor.NetCim6.Client
{
    internal class DriverCollectionManager : AbstractManager, IDriverCollectionManager
    {
        private readonly IDriverCollectionManager manager;

        public DriverCollectionManager(IDriverCollectionManager manager)
        {
            if (manager == null)
                throw new ArgumentNullException("manager");

            this.manager = manager;
        }

        #region IDriverCollectionManager members

        /// <summary>
        /// A null packageID is forwarded unchanged when the caller omits it, and the result is the
        /// id returned by the wrapped service.
        /// </summary>
        public int AddDriverCollection(DriverCollectionAttributes attributes, string packageID = null)
        {
            return ExecuteFunction(() => this.manager.AddDriverCollection(attributes, packageID));
        }

        /// <summary>
        /// The params ids are forwarded as one array, and calling it with no ids sends an empty
        /// array in a single call.
        /// </summary>
        public void DeleteDriverCollection(params int[] ids)
        {
            ExecuteAction(() => this.manager.DeleteDriverCollection(ids));
        }

        public DriverCollection GetDriverCollection(int id)
        {
            return ExecuteFunction(() => this.manager.GetDriverCollection(id));
        }

        /// <summary>
        /// Paging values pass through unchanged, so the defaults request the first 1000 entries
        /// starting at 0.
        /// </summary>
        public ListResult<DriverCollection> ListDriverCollections(DriverCollectionFilter filter = null, IEnumerable<OrderDefinition<DriverCollectionPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            return ExecuteFunction(() => this.manager.ListDriverCollections(filter, orderDefinitions, skip, take));
        }

        public bool UpdateDriverCollection(int id, DriverCollectionAttributes attributes)
        {
            return ExecuteFunction(() => this.manager.UpdateDriverCollection(id, attributes));
        }

        #endregion
    }
}
