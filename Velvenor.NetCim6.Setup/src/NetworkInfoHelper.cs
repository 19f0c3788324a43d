using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Velvenor.NetCim6.Setup
{
    /// <summary>
    /// This machine's name and addresses, the defaults for the server, content server and multicast
    /// interface settings.
    /// </summary>
    public static class NetworkInfoHelper
    {
        public static string GetHostName()
        {
            return Dns.GetHostName();
        }

        /// <summary>
        /// The IPv4 unicast addresses of the network interfaces that are up, loopback left out.
        /// </summary>
        public static IEnumerable<IPAddress> GetIPAddresses()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(x => x.OperationalStatus == OperationalStatus.Up && x.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(x => x.GetIPProperties().UnicastAddresses)
                .Select(x => x.Address)
                .Where(x => x.AddressFamily == AddressFamily.InterNetwork)
                .ToList();
        }
    }
}
