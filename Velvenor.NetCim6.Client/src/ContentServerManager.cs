/*
 * Forwards content server operations to a wrapped service, each inside AbstractManager's exception
 * mapping, so callers only have to catch the client's exception types. Calls with a result go
 * through ExecuteFunction and the delete goes through ExecuteAction.
 */
using System;
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.ContentServerManagement;

namespace Velvenor.NetCim6.Client
{
    internal class ContentServerManager : AbstractManager, IContentServerManager
    {
        private readonly IContentServerManager manager;

        public ContentServerManager(IContentServerManager manager)
        {
            if (manager == null)
                throw new ArgumentNullException("manager");

            this.manager = manager;
        }

        #region IContentServerManager members

        public ContentServer GetContentServer(int id)
        {
            return ExecuteFunction(() => this.manager.GetContentServer(id));
        }

        public ListResult<ContentServer> ListContentServers(ContentServerFilter filter = null, IEnumerable<OrderDefinition<ContentServerPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            return ExecuteFunction(() => this.manager.ListContentServers(filter, orderDefinitions, skip, take));
        }

        public int AddContentServer(ContentServerAttributes attributes)
        {
            return ExecuteFunction(() => this.manager.AddContentServer(attributes));
        }

        public bool UpdateContentServer(int id, ContentServerAttributes attributes)
        {
            return ExecuteFunction(() => this.manager.UpdateContentServer(id, attributes));
        }

        public void DeleteContentServer(int id)
        {
            // This takes a single id rather than a params array, so removing several servers takes
            // several calls, each mapped separately.
            ExecuteAction(() => this.manager.DeleteContentServer(id));
        }

        /// <summary>
        /// The dictionary is returned from the wrapped service as is, and a failure of the call
        /// itself throws through the mapping instead of yielding an entry.
        /// </summary>
        public IDictionary<int, bool> CheckContentServersOnline(IEnumerable<int> ids)
        {
            return ExecuteFunction(() => this.manager.CheckContentServersOnline(ids));
        }

        #endregion
    }
}
