/*
 * Validates a batch of network interface attributes before they are added. First, each item's own
 * Validate result must be empty. Then every referenced host ID must exist according to the host
 * reader. Either failure throws a NetCimBusinessException, and the second one lists the unknown
 * host IDs joined by commas.
 */
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.DataAccess;
using System;
using System.Collections.Generic;
using System.Linq;
#pragma warning disable 1591

namespace Velvenor.NetCim6.Core
{
    internal class NetworkInterfaceValidation : INetworkInterfaceValidation
    {
        private readonly INetworkInterfaceReader networkInterfaceReader;
        private readonly IHostReader hostReader;

        public NetworkInterfaceValidation(INetworkInterfaceReader networkInterfaceReader, IHostReader hostReader)
        {
            if (networkInterfaceReader == null)
                throw new ArgumentNullException("networkInterfaceReader");

            if (hostReader == null)
                throw new ArgumentNullException("hostReader");

            this.networkInterfaceReader = networkInterfaceReader;
            this.hostReader = hostReader;
        }

        public void ValidateAddNetworkInterfaces(IEnumerable<NetworkInterfaceAttributes> attributes)
        {
            // Per-item checks run before the host lookup, so a malformed item fails without
            // querying hosts.
            CheckValidAttributes(attributes);
            CheckAttributes(attributes);
        }

        private static void CheckValidAttributes(IEnumerable<NetworkInterfaceAttributes> attributes)
        {
            foreach (NetworkInterfaceAttributes attribute in attributes)
            {
                if (attribute.Validate().Any())
                {
                    throw new NetCimBusinessException("InvalidNetworkInterfaceAttributes");
                }
            }
        }

        private void CheckAttributes(IEnumerable<INetworkInterfaceAttributes> attributes)
        {
            ICollection<int> invalidHostIDs;

            // The attributes sequence is enumerated a second time here, and invalidHostIDs is only
            // read when HostsExist reports a missing host.
            if (!this.hostReader.HostsExist(attributes.Select(x => x.HostID), out invalidHostIDs))
            {
                throw new NetCimBusinessException("InvalidHostID", String.Join(", ", invalidHostIDs));
            }
        }
    }
}
