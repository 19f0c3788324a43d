/*
 * WCF service contract that lets clients page through, read and update configuration entries. It
 * has no add or delete operation, so clients cannot change which entries exist.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System.ServiceModel;

namespace Velvenor.NetCim6.Common.ConfigManagement
{
    [ServiceContract(Namespace = "http://deploy.example/netcim6/server")]
    public interface IConfigManager
    {
        #region CRUD
        /// <summary>
        /// Uses the same paging shape as the other managers: null filter and ordering, skip 0, take
        /// 1000.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        ListResult<ConfigEntry> ListConfigEntries
        (
            ConfigEntryFilter filter = null,
            IEnumerable<OrderDefinition<ConfigEntryPropertyName>> orderDefinitions = null,
            int skip = 0,
            int take = 1000
        );

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        ConfigEntry GetConfigEntry(int id);

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        bool UpdateConfigEntry(int id, ConfigAttributes attributes);
        #endregion
    }
}
