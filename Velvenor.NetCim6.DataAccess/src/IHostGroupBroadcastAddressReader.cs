using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostGroupManagement;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Read contract for the broadcast addresses of host groups.
    /// </summary>
    public interface IHostGroupBroadcastAddressReader
    {
        ListResult<HostGroupBroadcastAddress> ListHostGroupBroadcastAddresses(HostGroupBroadcastAddressFilter filter, IEnumerable<OrderDefinition<HostGroupBroadcastAddressPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000);
    }
}
