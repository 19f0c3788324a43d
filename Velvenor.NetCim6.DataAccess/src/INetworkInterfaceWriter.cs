/*
 * Declares a single bulk save of network interface attribute sets.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common.HostManagement;

namespace Velvenor.NetCim6.DataAccess
{
    public interface INetworkInterfaceWriter
    {
        void SaveNetworkInterfaces(IEnumerable<INetworkInterfaceAttributes> attributes);
    }
}
