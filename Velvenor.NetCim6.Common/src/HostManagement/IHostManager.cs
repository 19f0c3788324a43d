/*
 * WCF service contract for hosts. It offers paged listing and free-text search, CRUD with single
 * and batch delete, a reset of the ConfigChanged flag, a sync summary, and a set of import
 * operations. ReadImportHostFile turns a stream into ImportHostAttributes. ImportHosts returns an
 * ImportHostHandle, and GetImportHostHandle fetches a handle again by its Guid. Every operation
 * declares WcfFaultMessage as its typed fault.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Velvenor.NetCim6.Common.HostManagement
{
    [ServiceContract(Namespace = "http://deploy.example/netcim6/server")]
    public interface IHostManager
    {
        #region CRUD
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        ListResult<Host> ListHosts
        (
            HostFilter filter = null,
            IEnumerable<OrderDefinition<HostPropertyName>> orderDefinitions = null,
            int skip = 0,
            int take = 1000
        );

        /// <summary>
        /// Pages like ListHosts, but is driven by one search string instead of a filter and
        /// ordering.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        ListResult<Host> SearchHosts(string searchCriteria, int skip = 0, int take = 1000);

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        Host GetHost(int id);

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        int AddHost(HostAttributes attributes);

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        bool UpdateHost(int id, HostAttributes attributes);

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        void DeleteHost(int id);

        /// <summary>
        /// Batch form of DeleteHost; params lets callers pass any number of ids, including none.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        void DeleteHosts(params int[] ids);

        /// <summary>
        /// Clears the flag for a batch of hosts given by id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        void ResetConfigChangedFlag(IEnumerable<int> ids);
        #endregion

        /// <summary>
        /// Returns a System.IO.Stream, which the caller reads and disposes.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        System.IO.Stream PublishImportHostTemplate();

        /// <summary>
        /// The Stream is the only parameter, as WCF streaming requires when a Stream forms the
        /// message body.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        ICollection<ImportHostAttributes> ReadImportHostFile(System.IO.Stream stream);

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        ImportHostHandle ImportHosts(IEnumerable<HostAttributes> attributes);

        /// <summary>
        /// Looks up an import handle by its Guid id, so the handle that ImportHosts returned can be
        /// fetched again later.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        ImportHostHandle GetImportHostHandle(Guid handleID);

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        HostSyncSummaryState GetHostSyncSummaryState();
    }
}
