/*
 * WCF service contract for host groups and the broadcast addresses attached to them. The CRUD
 * operations work on one whole group per call. The other operations add, list, enable or disable,
 * delete and consolidate broadcast addresses. An entry is addressed by its own id, and the group
 * is addressed by hostGroupID where one is passed. Every operation declares WcfFaultMessage as its
 * typed fault.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Velvenor.NetCim6.Common.HostGroupManagement
{
    [ServiceContract(Namespace = "http://deploy.example/netcim6/server")]
    public interface IHostGroupManager
    {
        #region CRUD
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        ListResult<HostGroup> ListHostGroups
        (
            HostGroupFilter filter = null,
            IEnumerable<OrderDefinition<HostGroupPropertyName>> orderDefinitions = null,
            int skip = 0,
            int take = 1000
        );

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        HostGroup GetHostGroup(int id);

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        int AddHostGroup(HostGroupAttributes attributes);

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        bool UpdateHostGroup(int id, HostGroupAttributes attributes);

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        void DeleteHostGroup(int id);
        #endregion

        /// <summary>
        /// Attaches the address to the group named by hostGroupID, which comes after the
        /// attributes, unlike the other add methods.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        int AddHostGroupBroadcastAddress(HostGroupBroadcastAddressAttributes attributes, int hostGroupID);

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        void DeleteHostGroupBroadcastAddress(int id);

        /// <summary>
        /// filter has no default here, unlike every other list operation in these contracts, so
        /// direct callers must always supply it.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        ListResult<HostGroupBroadcastAddress> ListHostGroupBroadcastAddresses
        (
            HostGroupBroadcastAddressFilter filter,
            IEnumerable<OrderDefinition<HostGroupBroadcastAddressPropertyName>> orderDefinitions = null,
            int skip = 0,
            int take = 1000
        );

        /// <summary>
        /// Toggles a single entry by its own id without going through UpdateHostGroup.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        void SetHostGroupBroadcastAddressEnabledState(int id, bool enabled);

        /// <summary>
        /// Works on a whole group's broadcast address list, chosen by hostGroupID, and returns
        /// nothing.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        void ConsolidateHostGroupBroadcastAddresses(int hostGroupID);
    }
}
