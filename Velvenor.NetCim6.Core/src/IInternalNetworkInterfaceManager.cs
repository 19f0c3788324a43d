/*
 * Adds network interfaces in bulk from a collection of their attribute sets.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common.HostManagement;

namespace Velvenor.NetCim6.Core
{
    internal interface IInternalNetworkInterfaceManager
    {
        void AddNetworkInterfaces(IEnumerable<NetworkInterfaceAttributes> attributes);
    }
}
