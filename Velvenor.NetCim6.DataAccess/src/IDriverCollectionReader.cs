/*
 * Declares paged listing, lookup by ID and existence checks for driver collections.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.DriverCollectionManagement;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Read contract for driver collections.
    /// </summary>
    public interface IDriverCollectionReader
    {
        ListResult<DriverCollection> ListDriverCollections(DriverCollectionFilter filter = null, IEnumerable<OrderDefinition<DriverCollectionPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000);
        DriverCollection GetDriverCollection(int id);
        bool CheckDriverCollectionIDsExist(IEnumerable<int> ids, out ICollection<int> unknownIDs);
        /// <summary>
        /// A collection is identified by hardware type, OS version and architecture, the same keys
        /// HostRuntimeDataAccess uses to pick a host's drivers. idExclude defaults to null.
        /// </summary>
        bool CheckDriverCollectionExists(int hardwareTypeID, OSVersion operatingSystem, OSArchitecture architecture, int? idExclude = null);
    }
}
