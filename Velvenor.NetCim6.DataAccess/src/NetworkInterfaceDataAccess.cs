using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic.Core;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.Entities;
using log4net;
using System.Reflection;
using NetworkInterfaceEntity = Velvenor.NetCim6.Entities.NetworkInterface;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// All reads and writes go only through the cards that the permission reader returns, so
    /// callers never see or change cards outside their rights.
    /// </summary>
    internal class NetworkInterfaceDataAccess : INetworkInterfaceDataAccess, INetworkInterfaceReader, INetworkInterfaceWriter
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IRuntimePermissionReader permissionReader;

        public NetworkInterfaceDataAccess(IRuntimePermissionReader permissionReader)
        {
            this.permissionReader = permissionReader;
        }

        /// <summary>
        /// The dynamic filter and ordering strings come from the listing helper. The total counts
        /// every permitted card. The filtered count is taken before paging, so it reflects the
        /// filter but not skip/take.
        /// </summary>
        public ListResult<Common.HostManagement.NetworkInterface> ListNetworkInterfaces(NetworkInterfaceFilter filter = null, IEnumerable<OrderDefinition<NetworkInterfacePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            Log.Debug("List network interfaces.");

            try
            {
                using (var context = Entities.EntitiesFactory.CreateNetCimEntities())
                {
                    IQueryable<NetworkInterfaceEntity> networkInterfaces = null;
                    var filterString = NetworkInterfaceListingHelper.Instance.CreateConditionString(filter);
                    var orderingString = NetworkInterfaceListingHelper.Instance.CreateOrderingString(orderDefinitions);
                    var numItemsFiltered = 0;
                    var numItemsTotal = 0;

                    var allowedNetworkInterfaces = permissionReader.GetAccessibleNetworkInterfaces(context);
                    if (!string.IsNullOrEmpty(filterString))
                    {
                        // Distinct is applied before ordering because the dynamic filter can join
                        // to child rows and return the same card more than once.
                        networkInterfaces = allowedNetworkInterfaces.Select(networkInterface => networkInterface).Where(filterString).Distinct().OrderBy(orderingString);
                        numItemsTotal = allowedNetworkInterfaces.Count();
                        numItemsFiltered = networkInterfaces.Count();
                    }
                    else
                    {
                        networkInterfaces = allowedNetworkInterfaces.OrderBy(orderingString);
                        numItemsTotal = networkInterfaces.Count();
                        numItemsFiltered = numItemsTotal;
                    }

                    // The page is loaded into memory first, so the mapping runs in .NET and not
                    // inside the database query.
                    var nics = networkInterfaces.Skip(skip).Take(take).ToList().Select(x => NetworkInterfaceBuilder.CreateNetworkInterface(x)).ToList();

                    Log.DebugFormat("{0} network interfaces listed.", nics.Count);

                    return new ListResult<Common.HostManagement.NetworkInterface>
                               {
                                   Items = nics,
                                   NumItemsTotal = numItemsTotal,
                                   NumItemsFiltered = numItemsFiltered
                               };
                }
            }
            catch (NetCimDataAccessException)
            {
                // Rethrown as is, so it is not wrapped a second time below.
                throw;
            }
            catch (Exception e)
            {
                Log.Error("Error while reading network interfaces.", e);
                throw new NetCimDataAccessException("Error while reading network interfaces.", e);
            }
        }

        /// <summary>
        /// This is a full sync per host. Permitted cards of the given hosts whose MAC is not in the
        /// input are deleted. Cards are matched by MAC bytes, and unmatched ones are inserted.
        /// Everything is committed in one SaveChanges.
        /// </summary>
        public void SaveNetworkInterfaces(IEnumerable<INetworkInterfaceAttributes> attributes)
        {
            if(attributes == null) 
                throw new ArgumentNullException("attributes");

            Log.Debug("Update network interfaces.");

            try
            {
                using (var context = Entities.EntitiesFactory.CreateNetCimEntities())
                {
                    var now = DateTime.UtcNow;

                    var hostIDs = attributes.Select(nic => nic.HostID).Distinct();
                    // MACs are compared by content with SequenceEqual, because byte arrays compare
                    // by reference.
                    var macs = attributes.Select(x => x.MacAddress.GetAddressBytes());

                    var allowedNetworkInterfaces = permissionReader.GetAccessibleNetworkInterfaces(context);
                    var existing = allowedNetworkInterfaces.Where(x => hostIDs.Contains(x.HostID)).ToList();
                    RemoveNetworkInterfaces(existing.Where(e => hostIDs.Contains(e.HostID) && !macs.Any(x => x.SequenceEqual(e.MacAddress))), context);

                    foreach (var nic in attributes)
                    {
                        // The match is by MAC only, across every host in the batch, so a card that
                        // moved between two hosts in the same batch is updated in place and its
                        // HostID changes.
                        var existingNic = existing.FirstOrDefault(x => x.MacAddress.SequenceEqual(nic.MacAddress.GetAddressBytes()));
                        if (existingNic != null)
                        {
                            existingNic.Name = nic.Name;
                            existingNic.HostID = nic.HostID;
                            existingNic.Description = nic.Description;
                            UpdateIPConfigurations(existingNic.ID, nic.Configurations, now, context);
                        }
                        else
                        {
                            context.NetworkInterface.Add(NetworkInterfaceBuilder.CreateNetworkInterfaceEntity(nic, now));
                        }
                    }

                    context.SaveChanges();
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error("Error while update of network interfaces.", e);
                throw new NetCimDataAccessException("Error while update of network interfaces.", e);
            }
        }

        /// <summary>
        /// Each card's IP rows are removed first (keep 0), so the card itself can then be removed.
        /// </summary>
        private static void RemoveNetworkInterfaces(IEnumerable<NetworkInterfaceEntity> toDelete, NetCimEntities context)
        {
            foreach (var nic in toDelete)
            {
                RemoveIPConfigurations(nic.ID, 0, context);
            }

            context.NetworkInterface.RemoveRange(toDelete);
        }

        /// <summary>
        /// Rows are sorted oldest first, so Take drops the oldest. For example, 13 rows with keep
        /// 10 removes the 3 oldest. A keep value of 0 or less removes all rows.
        /// </summary>
        private static void RemoveIPConfigurations(int networkInterfaceID, int numberOfNewestEntriesToKeep, NetCimEntities context)
        {
            var ipConfigurations = context.IPConfiguration.Where(x => x.NetworkInterfaceID == networkInterfaceID).ToList().OrderBy(x => x.ModificationTime).ToList();
            if (ipConfigurations.Count > numberOfNewestEntriesToKeep)
            {
                // For example, with 12 existing rows and 2 new ones, keep is 10 - 2 = 8, so 4 rows
                // are deleted. Together with the 2 added rows that leaves 10.
                IEnumerable<Entities.IPConfiguration> toDelete = ipConfigurations.Take(ipConfigurations.Count - numberOfNewestEntriesToKeep);
                context.IPConfiguration.RemoveRange(toDelete);
            }
        }

        /// <summary>
        /// An existing row counts as the same network when its broadcast address matches. That row
        /// is overwritten and its modification time refreshed. Rows for other networks are added.
        /// In the end at most 10 rows stay per card.
        /// </summary>
        private static void UpdateIPConfigurations(int networkInterfaceID, IEnumerable<Common.HostManagement.IPConfiguration> ipsToSave, DateTime now, NetCimEntities context)
        {
            var numberOfNewConfigs = 0;
            // The rows are loaded into memory before the select, because GetBroadcastAddress
            // cannot be translated into SQL.
            var existingConfigs =
                (from ipConfig in context.IPConfiguration.Where(x => x.NetworkInterfaceID == networkInterfaceID).ToList()
                 select
                     new { IPConfig = ipConfig, BroadcastAddress = IPAddressExtension.GetBroadcastAddress(ipConfig.Address, ipConfig.SubnetMask) }).ToList();

            foreach (var ip in ipsToSave)
            {
                var broadcastAddress = ip.Address.GetBroadcastAddress(ip.SubnetMask);
                var existingConfig = existingConfigs.Where(x => x.BroadcastAddress.Equals(broadcastAddress)).Select(x => x.IPConfig).FirstOrDefault();
                if (existingConfig != null)
                {
                    existingConfig.Address = ip.Address.GetAddressBytes();
                    existingConfig.SubnetMask = ip.SubnetMask.GetAddressBytes();
                    existingConfig.ModificationTime = now;
                }
                else
                {
                    existingConfig = NetworkInterfaceBuilder.CreateIPConfigurationEntity(ip, now);
                    existingConfig.NetworkInterfaceID = networkInterfaceID;
                    context.IPConfiguration.Add(existingConfig);
                    numberOfNewConfigs++;
                }
            }

            // Only rows already stored are candidates for removal. The new rows are not saved yet,
            // so the limit is reduced by their count to keep the total at 10.
            RemoveIPConfigurations(networkInterfaceID, 10 - numberOfNewConfigs, context);
        }
    }
}
