using System;
using System.Linq;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.Common.PackageManagement;
using Velvenor.NetCim6.Entities;
using IPConfiguration = Velvenor.NetCim6.Common.HostManagement.IPConfiguration;
using NetworkInterface = Velvenor.NetCim6.Common.HostManagement.NetworkInterface;
using NetworkInterfaceEntity = Velvenor.NetCim6.Entities.NetworkInterface;
using IPConfigurationEntity = Velvenor.NetCim6.Entities.IPConfiguration;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Converts network cards and their IP settings between the HostManagement model and the stored
    /// entities.
    /// </summary>
    internal static class NetworkInterfaceBuilder
    {
        /// <summary>
        /// New and child rows all get the same creation time. The MAC address is stored as raw
        /// bytes, the form the data access uses to match cards.
        /// </summary>
        public static NetworkInterfaceEntity CreateNetworkInterfaceEntity(INetworkInterfaceAttributes networkInterface, DateTime creationTime)
        {
            return new NetworkInterfaceEntity
                       {
                           Name = networkInterface.Name,
                           MacAddress = networkInterface.MacAddress.GetAddressBytes(),
                           Description = networkInterface.Description,
                           HostID = networkInterface.HostID,
                           CreationTime = creationTime,
                           IPConfiguration = networkInterface.Configurations.Select(c => CreateIPConfigurationEntity(c, creationTime)).ToList()
                       };
        }

        /// <summary>
        /// On a new row the modification time equals the creation time, so it sorts correctly among
        /// existing rows by modification time.
        /// </summary>
        public static IPConfigurationEntity CreateIPConfigurationEntity(IPConfiguration ip, DateTime creationTime)
        {
            return new IPConfigurationEntity
                       {
                           Address = ip.Address.GetAddressBytes(),
                           SubnetMask = ip.SubnetMask.GetAddressBytes(),
                           CreationTime = creationTime,
                           ModificationTime = creationTime
                       };
        }

        /// <summary>
        /// Configurations come out newest first, by modification time, which matches the rule that
        /// only the newest records per card are kept.
        /// </summary>
        public static NetworkInterface CreateNetworkInterface(NetworkInterfaceEntity entity)
        {
            return new NetworkInterface
                       {
                           ID = entity.ID,
                           HostID = entity.HostID,
                           Name = entity.Name,
                           Description = entity.Description,
                           MacAddress = MacAddress.FromBytes(entity.MacAddress),
                           Configurations = entity.IPConfiguration.OrderByDescending(x => x.ModificationTime).Select(x => CreateIPConfiguration(x)).ToList(),
                           CreationTime = entity.CreationTime
                       };
        }

        private static IPConfiguration CreateIPConfiguration(IPConfigurationEntity ip)
        {
            return new IPConfiguration
                       {
                           Address = new System.Net.IPAddress(ip.Address),
                           SubnetMask = new System.Net.IPAddress(ip.SubnetMask)
                       };
        }
    }
}
