/*
 * Declares the queries on hardware types: paged listing, lookup by ID or name, existence checks
 * for IDs and names, and whether hosts still use given types.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HardwareTypeManagement;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Read contract for hardware types.
    /// </summary>
    public interface IHardwareTypeReader
    {
        /// <summary>
        /// Unless given, skip is 0 and take is 1000 items per page.
        /// </summary>
        ListResult<HardwareType> ListHardwareTypes(HardwareTypeFilter filter = null, IEnumerable<OrderDefinition<HardwareTypePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000);
        HardwareType GetHardwareType(int id);
        bool CheckHardwareTypeIDsExist(IEnumerable<int> ids, out ICollection<int> unknownIDs);
        bool CheckHardwareTypeNameExists(string name, int? idToExclude = null);
        int GetHardwareTypeIDByName(string name);
        bool AreHostsAssignedToHardwareTypes(IEnumerable<int> ids);
    }
}
