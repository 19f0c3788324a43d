/*
 * Read-only network interface settings: name, description, MAC address, owning host id and its IP
 * configurations.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Velvenor.NetCim6.Common.HostManagement
{
    public interface INetworkInterfaceAttributes
    {
        string Name { get; }
        string Description { get; }
        MacAddress MacAddress { get; }
        int HostID { get; }
        IEnumerable<IPConfiguration> Configurations { get; }
    }
}
