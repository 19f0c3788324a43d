/*
 * Builds a Wake-on-LAN magic packet of six 0xFF bytes followed by the MAC address repeated sixteen
 * times, and sends it as a UDP broadcast to the given address. The default port is 9.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using cscommon = Velvenor.NetCim6.ContentServer.Common;
using log4net;
using Velvenor.NetCim6.ContentServer.Common.HostPushManagement;
using Velvenor.NetCim6.Common;

namespace Velvenor.NetCim6.ContentServer.Core
{
    internal class NetworkHelper : INetworkHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const int TimeToLive = 128;

        public void WakeUp(MacAddress macAddress, IPAddress subnetAddress, int port = 9)
        {
            try
            {
                byte[] macBytes = macAddress.GetAddressBytes();
                using (UdpClient udpClient = new UdpClient() { EnableBroadcast = true })
                {
                    int index = 0;
                    // The buffer length is TimeToLive (128). With a six-byte MAC, 6 + 16 × 6 = 102
                    // bytes are filled, the last 26 stay zero, and all 128 bytes are sent.
                    byte[] buffer = new byte[TimeToLive];
                    for (int i = 0; i < 6; i++)
                    {
                        buffer[index++] = 0xFF;
                    }

                    for (int i = 0; i < 16; i++)
                    {
                        Buffer.BlockCopy(macBytes, 0, buffer, index, macBytes.Length);
                        index += macBytes.Length;
                    }

                    IPEndPoint endPoint = new IPEndPoint(subnetAddress, port);
                    udpClient.Send(buffer, TimeToLive, endPoint);
                }
            }
            catch (Exception e)
            {
                // Every failure is rethrown as NetCimException, which is the type
                // HostPushHandler.SendWakeUp catches.
                throw new NetCimException("Failed to send wake on LAN package.", e);
            }
        }
    }
}
