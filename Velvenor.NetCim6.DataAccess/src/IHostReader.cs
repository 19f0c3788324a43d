/*
 * Declares read access to hosts: network information and names for batches of IDs, a filtered
 * listing, a free-text search, a fetch by ID, and existence checks by ID, name or BIOS GUID.
 */
using System;
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostManagement;

namespace Velvenor.NetCim6.DataAccess
{
    public interface IHostReader
    {
        IEnumerable<HostNetworkInformation> ListHostNetworkInformation(IEnumerable<int> ids);
        /// <summary>
        /// A bare call passes no filter or ordering, with skip 0 and take 1000.
        /// </summary>
        ListResult<Host> ListHosts(HostFilter filter = null, IEnumerable<OrderDefinition<HostPropertyName>> orderDefinitions = null, 
            int skip = 0, int take = 1000);
        /// <summary>
        /// Unlike ListHosts, this takes one search string and has no defaults for skip and take, so
        /// callers must page explicitly.
        /// </summary>
        ListResult<Host> SearchHosts(string searchCriteria, int skip, int take);
        Host GetHost(int id);
        /// <summary>
        /// Each host ID maps to an array of names, not to a single name.
        /// </summary>
        IDictionary<int,string[]> GetHostNames(IEnumerable<int> ids);
        bool HostExists(int id);
        bool HostsExist(IEnumerable<int> ids, out ICollection<int> unknownHostIDs);
        bool HostNameExists(string name, int? hostIDExclude = null);
        bool HostBiosGuidExists(Guid biosGuid, int? hostIDExclude = null);
    }
}
