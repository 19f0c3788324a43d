/*
 * Computes a subnet's broadcast address by setting every host bit: each address byte is ORed with
 * the inverted mask byte.
 */
using System.Net;

namespace Velvenor.NetCim6.Common
{
    public static class IPAddressExtension
    {
        public static IPAddress GetBroadcastAddress(this byte[] address, byte[] subnetMask)
        {
            var broadcast = new byte[address.Length];
            for (int i = 0; i < broadcast.Length; i++)
            {
                broadcast[i] = (byte)(address[i] | ~subnetMask[i]);
            }

            return new IPAddress(broadcast);
        }

        public static IPAddress GetBroadcastAddress(this IPAddress address, IPAddress subnetMask)
        {
            return address.GetAddressBytes().GetBroadcastAddress(subnetMask.GetAddressBytes());
        }
    }
}
