using System.Collections.Generic;
using Velvenor.NetCim6.Common.DriverCollectionManagement;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Write contract for driver collections; each collection is linked to a package.
    /// </summary>
    public interface IDriverCollectionWriter
    {
        int AddDriverCollection(DriverCollectionAttributes attributes, string packageID);
        bool UpdateDriverCollection(int id, DriverCollectionAttributes attributes);
        void DeleteDriverCollections(IEnumerable<int> ids, out List<string> packageIDs);
    }
}
