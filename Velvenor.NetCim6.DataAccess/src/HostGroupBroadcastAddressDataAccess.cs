/*
 * Stores and reads broadcast addresses attached to host groups, looking up existing rows only
 * through the permission reader's accessible sets. Each public method opens its own entity
 * context, queries or changes it, saves once and logs and wraps unexpected failures in
 * NetCimDataAccessException. Rows are either user-defined, made by AddHostGroupBroadcastAddress,
 * or system-defined, which ConsolidateHostGroupBroadcastAddresses derives from the IP
 * configurations of the group's hosts. Deleting and enabling or disabling are refused for
 * system-defined rows.
 */
using log4net;

using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostGroupManagement;
using Velvenor.NetCim6.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using HostGroupBroadcastAddress = Velvenor.NetCim6.Common.HostGroupManagement.HostGroupBroadcastAddress;

namespace Velvenor.NetCim6.DataAccess
{
	public class HostGroupBroadcastAddressDataAccess : IHostGroupBroadcastAddressDataAccess
	{
		/// <summary>
		/// Supplies the filtered hosts, network interfaces and broadcast addresses that every
		/// lookup here is built on, so rows outside those sets are treated as absent.
		/// </summary>
		private readonly IRuntimePermissionReader permissionReader;

		public HostGroupBroadcastAddressDataAccess(IRuntimePermissionReader permissionReader)
		{
			this.permissionReader = permissionReader;
		}

		#region IHostGroupBroadcastAddressWriter implementation

		/// <summary>
		/// Returns the ID of the row that ends up user-defined: either a newly inserted row or an
		/// existing system-defined row for the same group and address, which is taken over.
		/// </summary>
		public int AddHostGroupBroadcastAddress(IHostGroupBroadcastAddressAttributes attributes, int hostGroupID)
		{
			if (attributes == null)
			{
				throw new System.ArgumentNullException("attributes");
			}

			Log.DebugFormat("Add new user defined host group broadcast address. Broadcast address: '{0}', host group ID: '{1}'",
				attributes.BroadcastAddress, hostGroupID);

			try
			{
				using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
				{
					Entities.HostGroupBroadcastAddress addressEntity = HostGroupBroadcastAddressBuilder.CreateHostGroupBroadcastAddressEntity(attributes, hostGroupID, true);

					Entities.HostGroupBroadcastAddress existingentity = this.permissionReader.GetAccessibleHostGroupBroadcastAddresses(context)
						.Where(x => x.HostGroupID == addressEntity.HostGroupID)
						.ToList()
						.SingleOrDefault(x => addressEntity.BroadcastAddress.SequenceEqual(x.BroadcastAddress));

					if (existingentity == null)
					{
						context.HostGroupBroadcastAddress.Add(addressEntity);
					}
					else
					{
						// A user-defined duplicate is refused; the general catch below wraps this
						// business exception like any other failure.
						if (existingentity.UserDefined)
						{
							throw new NetCimBusinessException("HostGroupBroadcastAddressUserDefinedAlreadyExists");
						}

						Log.DebugFormat("Matching system defined host group broadcast address already exists and will be updated.");

						existingentity.UserDefined = true;
						existingentity.Enabled = attributes.Enabled;
						addressEntity = existingentity;
					}

					// Zero written entries means neither the insert nor the takeover reached the
					// store.
					if (context.SaveChanges() <= 0)
					{
						throw new NetCimDataAccessException("Number of written objects must be greater than 0.");
					}

					Log.DebugFormat("User defined host group broadcast address added. ID: '{0}', broadcast address: '{1}', host group ID: '{2}'",
						addressEntity.ID, addressEntity.BroadcastAddress, addressEntity.HostGroupID);

					// Read after SaveChanges, so a newly inserted row carries the key the store
					// assigned.
					return addressEntity.ID;
				}
			}
			catch (Exception ex)
			{
				Log.Error("Error while adding host group broadcast address.", ex);
				throw new NetCimDataAccessException("Error while adding host group broadcast address.", ex);
			}
		}

		public void DeleteHostGroupBroadcastAddress(int id)
		{
			Log.DebugFormat("Delete host group broadcast address with id '{0}'.", id);

			try
			{
				using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
				{
					// Throws NetCimDataAccessException for an unknown or inaccessible ID; the
					// catch for that type rethrows it as is instead of wrapping it twice.
					Entities.HostGroupBroadcastAddress entity = this.GetHostGroupBroadcastAddressEntity(id, context);

					// System-defined rows are owned by consolidation and cannot be removed here.
					if (!entity.UserDefined)
					{
						throw new NetCimBusinessException("HostGroupBroadcastAddressSystemDefinedChangeNotAllowed");
					}

					context.HostGroupBroadcastAddress.Remove(entity);
					context.SaveChanges();

					Log.DebugFormat("Broadcast address '{0}' was deleted from host group '{1}'",
						entity.BroadcastAddress, entity.HostGroupID);
				}
			}
			catch (NetCimDataAccessException)
			{
				throw;
			}
			catch (Exception ex)
			{
				Log.Error("Error while deleting host group broadcast address.", ex);
				throw new NetCimDataAccessException("Error while deleting host group broadcast address.", ex);
			}
		}

		#endregion

		#region IHostGroupBroadcastAddressReader implementation

		/// <summary>
		/// Returns one page plus two counts. Example: 50 accessible rows, 8 matching the filter,
		/// skip 0 and take 1000 give 8 items, NumItemsTotal 50 and NumItemsFiltered 8.
		/// </summary>
		public ListResult<HostGroupBroadcastAddress> ListHostGroupBroadcastAddresses(HostGroupBroadcastAddressFilter filter, IEnumerable<OrderDefinition<HostGroupBroadcastAddressPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
		{
			Log.Debug("List host group broadcast addresses.");

			try
			{
				using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
				{
					IQueryable<Entities.HostGroupBroadcastAddress> query = null;

					// Both strings are dynamic LINQ expressions used by the string overloads of
					// Where and OrderBy; an empty condition skips filtering, so both counts equal
					// the accessible count.
					string filterCondition = HostGroupBroadcastAddressListingHelper.Instance.CreateConditionString(filter);
					string orderString = HostGroupBroadcastAddressListingHelper.Instance.CreateOrderingString(orderDefinitions);

					int numFiltered = 0;
					int numTotal = 0;

					IQueryable<Entities.HostGroupBroadcastAddress> accessibleHostGroupBroadcastAddresses = this.permissionReader.GetAccessibleHostGroupBroadcastAddresses(context);

					if (!string.IsNullOrEmpty(filterCondition))
					{
						query = accessibleHostGroupBroadcastAddresses
							.Select(broadcastAddress => broadcastAddress)
							.Where(filterCondition)
							.Distinct()
							.OrderBy(orderString);

						numTotal = accessibleHostGroupBroadcastAddresses.Count();
						numFiltered = query.Count();
					}
					else
					{
						query = accessibleHostGroupBroadcastAddresses
							.OrderBy(orderString);

						numTotal = query.Count();
						numFiltered = numTotal;
					}

					// Paging runs in the query after ordering; ToList materialises the page before
					// the builder turns the stored bytes into IPAddress objects in memory.
					List<HostGroupBroadcastAddress> broadcastAddresses = query
						.Skip(skip)
						.Take(take)
						.ToList()
						.Select(x => HostGroupBroadcastAddressBuilder.CreateHostGroupBroadcastAddress(x))
						.ToList();

					Log.DebugFormat("{0} host group broadcast addresses listed.", broadcastAddresses.Count);

					return new ListResult<HostGroupBroadcastAddress>()
					{
						Items = broadcastAddresses,
						NumItemsTotal = numTotal,
						NumItemsFiltered = numFiltered
					};
				}
			}
			catch (Exception ex)
			{
				Log.Error("Error while reading host group broadcast addresses.", ex);
				throw new NetCimDataAccessException("Error while reading host group broadcast addresses.", ex);
			}
		}

		#endregion

		#region IHostGroupBroadcastAddressWriter implementation

		/// <summary>
		/// Brings the group's system-defined rows in line with the broadcast addresses currently
		/// derived from its hosts, leaving user-defined rows untouched. Zero is rejected as a group
		/// ID.
		/// </summary>
		public void ConsolidateHostGroupBroadcastAddresses(int hostGroupID)
		{
			if (hostGroupID == default(int))
			{
				throw new ArgumentException("hostGroupID");
			}

			Log.Debug("Consolidate host group broadcast addresses.");

			try
			{
				using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
				{
					List<int> hostIDs = this.permissionReader.GetAccessibleHosts(context)
						.Where(host => host.HostGroupID == hostGroupID)
						.Select(host => host.ID)
						.ToList();

					List<Entities.IPConfiguration> ipConfigurations = this.permissionReader.GetAccessibleNetworkInterfaces(context)
						.Where(nwInterface => hostIDs.Contains(nwInterface.HostID))
						.SelectMany(nwInterface => nwInterface.IPConfiguration)
						.ToList();

					// This is a deferred query, evaluated again each time it is enumerated below.
					IEnumerable<IHostGroupBroadcastAddressAttributes> broadcastAddresses = this.ConsolidateHostGroupBroadcastAddresses(context, ipConfigurations);

					List<Entities.HostGroupBroadcastAddress> existingAddresses = this.permissionReader.GetAccessibleHostGroupBroadcastAddresses(context)
						.Where(x => x.HostGroupID == hostGroupID)
						.ToList();

					IEnumerable<Entities.HostGroupBroadcastAddress> addressesToDelete = existingAddresses
						.Where(x => !x.UserDefined)
						.ToList()
						.Where(x => !broadcastAddresses
							.Any(y => y.BroadcastAddress.GetAddressBytes().SequenceEqual(x.BroadcastAddress)));

					context.HostGroupBroadcastAddress.RemoveRange(addressesToDelete);

					broadcastAddresses.Where(x => !existingAddresses.Any(y => y.BroadcastAddress.SequenceEqual(x.BroadcastAddress.GetAddressBytes())))
						.ToList()
						.ForEach(x => context.HostGroupBroadcastAddress.Add(
							HostGroupBroadcastAddressBuilder.CreateHostGroupBroadcastAddressEntity(x, hostGroupID, false)));

					context.SaveChanges();
				}
			}
			catch (NetCimDataAccessException)
			{
				throw;
			}
			catch (Exception ex)
			{
				Log.Error("Error while consolidating host group broadcast addresses.", ex);
				throw new NetCimDataAccessException("Error while consolidating host group broadcast addresses.", ex);
			}
		}

		/// <summary>
		/// As with deletion, only user-defined rows may change; a system-defined row raises a
		/// business exception.
		/// </summary>
		public void SetHostGroupBroadcastAddressEnabledState(int id, bool enabled)
		{
			Log.DebugFormat("Update enabled state on host group broadcast address with id '{0}'.", id);

			try
			{
				using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
				{
					Entities.HostGroupBroadcastAddress entity = this.GetHostGroupBroadcastAddressEntity(id, context);

					if (!entity.UserDefined)
					{
						throw new NetCimBusinessException("HostGroupBroadcastAddressSystemDefinedChangeNotAllowed");
					}

					entity.Enabled = enabled;

					context.SaveChanges();

					Log.DebugFormat("Enabled state of broadcast address '{0}' on host group '{1}' was updated.",
						entity.BroadcastAddress, entity.HostGroupID);
				}
			}
			catch (NetCimDataAccessException)
			{
				throw;
			}
			catch (Exception ex)
			{
				Log.Error("Error while updating enabled state on host group broadcast address.", ex);
				throw new NetCimDataAccessException("Error while updating host group broadcast address.", ex);
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Shared lookup for deletion and enabled-state changes; a row that is missing from the
		/// accessible set is logged and raised as NetCimDataAccessException.
		/// </summary>
		private Entities.HostGroupBroadcastAddress GetHostGroupBroadcastAddressEntity(int id, NetCimEntities context)
		{
			Entities.HostGroupBroadcastAddress entity = this.permissionReader.GetAccessibleHostGroupBroadcastAddresses(context)
				.SingleOrDefault(x => x.ID == id);

			if (entity == null)
			{
				string message = string.Format("Host group broadcast address with id '{0}' does not exist.", id);

				Log.Error(message);
				throw new NetCimDataAccessException(message);
			}

			return entity;
		}

		private IEnumerable<IHostGroupBroadcastAddressAttributes> ConsolidateHostGroupBroadcastAddresses(NetCimEntities context, IEnumerable<Entities.IPConfiguration> ipConfigurations)
		{
			if (context == null)
			{
				throw new System.ArgumentNullException("context");
			}

			if (ipConfigurations == null)
			{
				throw new System.ArgumentNullException("ipConfigurations");
			}

			return ipConfigurations
				.Select(ipConfig => ipConfig.Address.GetBroadcastAddress(ipConfig.SubnetMask))
				.Where(broadcastAddress => !broadcastAddress.Equals(new System.Net.IPAddress(new byte[] { 169, 254, 255, 255 })))
				.Distinct()
				.Select(x => new HostGroupBroadcastAddressAttributes
				{
					BroadcastAddress = x,
					Enabled = true
				});
		}

		#endregion

		/// <summary>
		/// Logger named after the declaring class.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
