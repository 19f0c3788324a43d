/*
 * Declares validation for adding network interfaces, given as a collection of attribute sets.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common.HostManagement;

namespace Velvenor.NetCim6.Core
{
    internal interface INetworkInterfaceValidation
    {
        void ValidateAddNetworkInterfaces(IEnumerable<NetworkInterfaceAttributes> attributes);
    }
}
