/*
 * Wakes and refreshes the hosts described by host push configurations. PushHosts hands all of the
 * work to a background task. That task first sends Wake-on-LAN packets for every MAC address over
 * every subnet broadcast address of each configuration, with all pairs in parallel, and blocks
 * until they finish. It then sends a Host Agent refresh to every sequence host name and every IP
 * address, also in parallel. Send and refresh failures are logged as warnings, and the caller
 * never waits on any of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using cscommon = Velvenor.NetCim6.ContentServer.Common;
using log4net;
using Velvenor.NetCim6.ContentServer.Common.HostPushManagement;
using Velvenor.NetCim6.Common;

namespace Velvenor.NetCim6.ContentServer.Core
{
    internal class HostPushHandler : IHostPushHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IHostAgentProxyFactory hostAgentProxyFactory;
        private readonly INetworkHelper networkHelper;

        public HostPushHandler(IHostAgentProxyFactory hostAgentProxyFactory, INetworkHelper networkHelper)
        {
            this.hostAgentProxyFactory = hostAgentProxyFactory;
            this.networkHelper = networkHelper;
        }

        private void WakeUpHost(IEnumerable<MacAddress> macAddresses, IEnumerable<IPAddress> broadcastAddresses)
        {
            // Every MAC address is paired with every broadcast address, and all pairs run in
            // parallel. The Wait calls block pool threads until each pair has sent all of its
            // packets.
            Parallel.ForEach(macAddresses, m =>
                {
                    Parallel.ForEach(broadcastAddresses, x =>
                        {
                            this.SendWakeUp(m, x, 6).Wait();
                        });
                });
        }

        private async Task SendWakeUp(cscommon.HostPushManagement.MacAddress macAddress, IPAddress broadcastAddress, int numberOfPackages = 6)
        {
            await Task.Run(async () =>
                {
                    try
                    {
                        for (int i = 0; i < numberOfPackages; i++)
                        {
                            Log.DebugFormat("Sending wake on LAN package #{2} to MAC address '{0}' using broadcast address '{1}'.", macAddress, broadcastAddress, i + 1);
                            this.networkHelper.WakeUp(macAddress, broadcastAddress);
                            // The delay also follows the last packet, so six packets take 60
                            // seconds per pair.
                            await Task.Delay(10000);
                        }
                    }
                    catch (NetCimException x)
                    {
                        Log.Warn(string.Format("Failed to send wake on LAN package to MAC address '{0}' using broadcast address '{1}'.", macAddress, broadcastAddress), x);
                    }
                });
        }

        private async Task RefreshHost(string hostName)
        {
            await Task.Run(() =>
                {
                    try
                    {
                        Log.DebugFormat("Sending Host Agent refresh command to host name '{0}'.", hostName);
                        // A new agent proxy is created for each host.
                        this.hostAgentProxyFactory.CreateAgentProxy(hostName).Refresh();
                    }
                    catch (Exception e)
                    {
                        Log.Warn(string.Format("Host Agent refresh command could not be sent to host name '{0}'.", hostName), e);
                    }
                });
        }

        /// <summary>
        /// The input is enumerated three times, so it must yield the same items on every pass.
        /// The hosts are refreshed once their wake packets are sent, about a minute later, so this
        /// runs in the background and the caller's push returns at once.
        /// </summary>
        public void PushHosts(IEnumerable<HostPushConfiguration> hostPushConfigurations)
        {
            Task.Run(() =>
            {
                Parallel.ForEach(hostPushConfigurations, x =>
                    {
                        this.WakeUpHost(x.MacAddresses, x.SubnetBroadcastAddresses);
                    });

                // Host names and IP address strings are refreshed the same way, so a host listed
                // both ways gets two refresh commands.
                var sum = hostPushConfigurations.SelectMany(x => x.SequenceHostNames).ToList();
                sum.AddRange(hostPushConfigurations.SelectMany(x => x.IPAddresses.Select(y => y.ToString())));
                Parallel.ForEach(sum, x =>
                    {
                        this.RefreshHost(x).Wait();
                    });
            });
        }
    }
}
