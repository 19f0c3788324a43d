using System.Collections.Generic;
using Velvenor.NetCim6.Client;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HardwareTypeManagement;
using Velvenor.NetCim6.Common.HostGroupManagement;
using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.Common.Permission;
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using log4net;

namespace Velvenor.NetCim6.OsdHandler.Service
{
    /// <summary>
    /// Holds one server proxy, set by Logon; listing, adding hosts and creating jobs all use it.
    /// </summary>
    public class NetCimClientService : INetCimClientService
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private NetCimServerProxy proxy = null;

        /// <summary>
        /// Without a credential the proxy is built with the host and port only.
        /// </summary>
        public void Logon(string hostName, int port, NetworkCredential credential = null)
        {
            if (credential == null)
            {
                proxy = new NetCimServerProxy(hostName, port);
            }
            else
            {
                proxy = new NetCimServerProxy(credential, hostName, port);
            }

            var profile = proxy.PermissionManager.GetUserPermissionProfile();

            // No profile, or neither Administrator nor User role: the proxy is cleared, so the
            // list calls return null, and the throw makes the caller report a failed logon.
            if (profile == null || (!profile.Role.HasFlag(Role.Administrator) &&
                                    !profile.Role.HasFlag(Role.User)))
            {
                proxy = null;
                throw new Exception();
            }
        }

        /// <summary>
        /// Returns null both when not logged on and when the server call fails.
        /// </summary>
        public ICollection<HostGroup> ListHostGroups()
        {
            if (proxy != null)
            {
                ICollection<HostGroup> hostGroups;

                try
                {
                    // Sorted by Name ascending on the server side.
                    IEnumerable<OrderDefinition<HostGroupPropertyName>> orderDefinitions =
                        new List<OrderDefinition<HostGroupPropertyName>>
                            {
                                new OrderDefinition<HostGroupPropertyName>
                                    {
                                        PropertyName = HostGroupPropertyName.Name,
                                        SortOrder = SortOrder.Ascending
                                    }
                            };

                    hostGroups = proxy.HostGroupManager.ListHostGroups(orderDefinitions: orderDefinitions).Items;
                }
                catch (Exception e)
                {
                    Log.Error("Failed to get list of host groups.", e);
                    hostGroups = null;
                }
                return hostGroups;
            }

            Log.Error("Could to get list of host groups. Logon must be done first.");
            return null;
        }

        public ICollection<HardwareType> ListHardwareTypes()
        {
            if (proxy != null)
            {
                ICollection<HardwareType> hardwareTypes = null;
                try
                {
                    // Sorted by Name on the client after the full list is fetched; null on failure
                    // or before logon.
                    hardwareTypes =
                        proxy.HardwareTypeManager.ListHardwareTypes().Items.OrderBy(x => x.Name).ToList();
                }
                catch (Exception e)
                {
                    Log.Error("Failed to get list of hardware types.", e);
                    return null;
                }
                return hardwareTypes;
            }

            Log.Error("Could to get list of hardware types. Logon must be done first.");
            return null;
        }


        /// <summary>
        /// No proxy check here: without a prior successful Logon this throws, and the exception
        /// reaches RegisterHost's catch.
        /// </summary>
        public int AddHost(HostAttributes hostAttributes)
        {
            return proxy.HostManager.AddHost(hostAttributes);
        }

        public void CreateJob(int hostID, bool enableShutdown, bool enableMulticast)
        {
            // AvailableTime is a fixed UTC instant rather than the current time.
            DateTime unixStart = new DateTime(2015, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // A rebuild job for this single host, with Wake-on-LAN off; shutdown and multicast
            // come from the caller.
            var deploymentJobConfig = new DeploymentJobConfig
            {
                AvailableTime = unixStart,
                Rebuild = true,
                WakeOnLanEnabled = false,
                Shutdown = enableShutdown,
                MulticastEnabled = enableMulticast,
                HostIDs = new List<int> {hostID},
                Name = "Host Registration Full Deployment"
            };

            proxy.HostJobManager.CreateDeploymentJob(deploymentJobConfig);
        }
    }
}
