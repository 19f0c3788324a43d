/*
 * WCF service contract for driver collections: paged listing, lookup by id, add with an optional
 * packageID, update and batch delete. Every operation declares WcfFaultMessage as its typed fault.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Velvenor.NetCim6.Common.DriverCollectionManagement
{
    [ServiceContract(Namespace = "http://deploy.example/netcim6/server")]
    public interface IDriverCollectionManager
    {
        #region CRUD
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        ListResult<DriverCollection> ListDriverCollections
        (
            DriverCollectionFilter filter = null,
            IEnumerable<OrderDefinition<DriverCollectionPropertyName>> orderDefinitions = null,
            int skip = 0,
            int take = 1000
        );

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        DriverCollection GetDriverCollection(int id);

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        int AddDriverCollection(DriverCollectionAttributes attributes, string packageID = null);

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        bool UpdateDriverCollection(int id, DriverCollectionAttributes attributes);

        /// <summary>
        /// params allows several ids per call; passing none sends an empty array.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        void DeleteDriverCollection(params int[] ids);
        #endregion
    }
}
