/*
 * Declares validation for driver collection operations: get and update by id, add by attributes,
 * and deletion over a collection of ids so several are checked together.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common.DriverCollectionManagement;

namespace Velvenor.NetCim6.Core
{
    internal interface IDriverCollectionValidation
    {
        void ValidateGetDriverCollection(int id);
        void ValidateAddDriverCollection(DriverCollectionAttributes attributes);
        void ValidateUpdateDriverCollection(int id, DriverCollectionAttributes attributes);
        void ValidateDeleteDriverCollections(IEnumerable<int> ids);
    }
}
