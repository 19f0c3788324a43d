/*
 * Declares read access to network interfaces as one filtered, ordered and paged listing; a bare
 * call passes no filter or ordering, with skip 0 and take 1000.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostManagement;

namespace Velvenor.NetCim6.DataAccess
{
    public interface INetworkInterfaceReader
    {
        ListResult<NetworkInterface> ListNetworkInterfaces(NetworkInterfaceFilter filter = null, IEnumerable<OrderDefinition<Velvenor.NetCim6.Common.HostManagement.NetworkInterfacePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000);
    }
}
