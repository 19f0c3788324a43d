/*
 * WCF service contract for content server records, with paged listing, lookup by id, add, update,
 * single delete and a bulk online check. Every operation declares WcfFaultMessage as its typed
 * fault.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System.ServiceModel;

namespace Velvenor.NetCim6.Common.ContentServerManagement
{
    [ServiceContract(Namespace = "http://deploy.example/netcim6/server")]
    public interface IContentServerManager
    {
        #region CRUD
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        ListResult<ContentServer> ListContentServers
        (
            ContentServerFilter filter = null,
            IEnumerable<OrderDefinition<ContentServerPropertyName>> orderDefinitions = null,
            int skip = 0,
            int take = 1000
        );

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        ContentServer GetContentServer(int id);

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        int AddContentServer(ContentServerAttributes attributes);

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        bool UpdateContentServer(int id, ContentServerAttributes attributes);

        /// <summary>
        /// Deletes exactly one id per call, unlike the params-based deletes of boot images and
        /// driver collections.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        void DeleteContentServer(int id);
        #endregion

        /// <summary>
        /// Checks many servers in one round trip and returns one bool per server, keyed by its id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        IDictionary<int, bool> CheckContentServersOnline(IEnumerable<int> ids);
    }
}
