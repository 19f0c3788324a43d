/*
 * Holds the data for one host push: its sequence host names and its IP, MAC and subnet broadcast
 * addresses, each as a settable sequence.
 */
using System.Collections.Generic;
using System.Net;

namespace Velvenor.NetCim6.ContentServer.Common.HostPushManagement
{
    public class HostPushConfiguration
    {
        public IEnumerable<string> SequenceHostNames { get; set; }

        public IEnumerable<IPAddress> IPAddresses { get; set; }

        public IEnumerable<MacAddress> MacAddresses { get; set; }

        public IEnumerable<IPAddress> SubnetBroadcastAddresses { get; set; }
    }
}
