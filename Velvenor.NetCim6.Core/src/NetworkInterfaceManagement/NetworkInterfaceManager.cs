using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core.NetworkInterfaceManagement
{
    /// <summary>
    /// Saves the network interfaces reported for hosts, then rebuilds the broadcast addresses of
    /// the host groups of those hosts.
    /// </summary>
    internal class NetworkInterfaceManager : IInternalNetworkInterfaceManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly INetworkInterfaceValidation validation;
        private readonly INetworkInterfaceDataAccess dataAccess;
        private readonly IHostGroupBroadcastAddressDataAccess hostGroupBroadcastAddressDataAccess;
        private readonly IHostDataAccess hostDataAccess;

        public NetworkInterfaceManager(INetworkInterfaceValidation validation, INetworkInterfaceDataAccess dataAccess, IHostGroupBroadcastAddressDataAccess hostGroupBroadcastAddressDataAccess, IHostDataAccess hostDataAccess)
        {
            this.validation = validation ?? throw new ArgumentNullException(nameof(validation));
            this.dataAccess = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));
            this.hostGroupBroadcastAddressDataAccess = hostGroupBroadcastAddressDataAccess ?? throw new ArgumentNullException(nameof(hostGroupBroadcastAddressDataAccess));
            this.hostDataAccess = hostDataAccess ?? throw new ArgumentNullException(nameof(hostDataAccess));
        }

        /// <summary>
        /// Each host's interfaces are replaced by the given ones.
        /// </summary>
        public void AddNetworkInterfaces(IEnumerable<NetworkInterfaceAttributes> attributes)
        {
            ManagerCall.Execute(Log, "adding network interfaces", () =>
            {
                // Validation comes first, so rejected input saves nothing.
                this.validation.ValidateAddNetworkInterfaces(attributes);
                // The attributes are enumerated by validation, the save and the grouping below, so
                // they must yield the same items each time.
                this.dataAccess.SaveNetworkInterfaces(attributes);

                // This runs after the save, so the groups are rebuilt from the new interfaces.
                // Each host is looked up once and each group is rebuilt once: 4 interfaces on 2
                // hosts in 1 group give 2 lookups and 1 rebuild.
                attributes.Select(x => x.HostID).Distinct().Select(x => this.hostDataAccess.GetHost(x).HostGroupID).Distinct().ToList()
                    .ForEach(x => this.hostGroupBroadcastAddressDataAccess.ConsolidateHostGroupBroadcastAddresses(x));
            });
        }
    }
}
