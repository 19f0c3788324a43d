/*
 * Declares read access to host groups: a filtered, ordered and paged listing, a fetch by ID,
 * existence checks for one or many IDs, and name checks and lookups.
 */
using System;
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostGroupManagement;

namespace Velvenor.NetCim6.DataAccess
{
    public interface IHostGroupReader
    {
        /// <summary>
        /// Every parameter is optional, so a bare call passes no filter or ordering, with skip 0
        /// and take 1000.
        /// </summary>
        ListResult<HostGroup> ListHostGroups(HostGroupFilter filter = null, IEnumerable<OrderDefinition<HostGroupPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000);
        HostGroup GetHostGroup(int id);
        bool HostGroupExists(int id);
        bool HostGroupsExist(IEnumerable<int> ids, out ICollection<int> unknownHostGroupIDs);
        bool HostGroupNameExists(string name, int? idExclude = null);
        int GetHostGroupIDByName(String name);
    }
}
