/*
 * WCF service contract for hardware type records: paged listing, lookup by id, add, update and
 * batch delete through params ids. Every operation declares WcfFaultMessage as its typed fault.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Velvenor.NetCim6.Common.HardwareTypeManagement
{
    [ServiceContract(Namespace = "http://deploy.example/netcim6/server")]
    public interface IHardwareTypeManager
    {
        #region CRUD
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        ListResult<HardwareType> ListHardwareTypes
        (
            HardwareTypeFilter filter = null,
            IEnumerable<OrderDefinition<HardwareTypePropertyName>> orderDefinitions = null,
            int skip = 0,
            int take = 1000
        );

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        HardwareType GetHardwareType(int id);

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        int AddHardwareType(HardwareTypeAttributes attributes);

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        bool UpdateHardwareType(int id, HardwareTypeAttributes attributes);

        /// <summary>
        /// Deletes several types in one call; with no ids the array is empty.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        void DeleteHardwareTypes(params int[] ids);
        #endregion
    }
}
