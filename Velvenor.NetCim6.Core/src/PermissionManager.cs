/*
 * Service-layer entry point for permission profiles: it validates requests through
 * IPermissionValidation, delegates storage to IPermissionDataAccess, and attaches directory
 * Account objects to profiles by SID through IActiveDirectoryHelper. Each create, update that
 * changed a row, or delete clears the global Cache.Instance afterwards. Exceptions not already of
 * the rethrown NetCim type are wrapped in a NetCimException that keeps the original as its inner
 * exception.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostGroupManagement;
using Velvenor.NetCim6.Common.Permission;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core
{
	internal class PermissionManager : IPermissionManager
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private readonly IPermissionValidation validation;
		private readonly IPermissionDataAccess dataAccess;
		private readonly IHostGroupDataAccess hostGroupDataAccess;
		private readonly IActiveDirectoryHelper activeDirectoryHelper;

		/// <summary>
		/// All four dependencies are required; a null one throws before any field is assigned.
		/// </summary>
		public PermissionManager(
			IPermissionValidation validation,
			IPermissionDataAccess dataAccess,
			IHostGroupDataAccess hostGroupDataAccess,
			IActiveDirectoryHelper activeDirectoryHelper)
		{
			if (validation is null)
			{
				throw new ArgumentNullException(nameof(validation));
			}

			if (dataAccess is null)
			{
				throw new ArgumentNullException(nameof(dataAccess));
			}

			if (hostGroupDataAccess is null)
			{
				throw new ArgumentNullException(nameof(hostGroupDataAccess));
			}

			if (activeDirectoryHelper is null)
			{
				throw new ArgumentNullException(nameof(activeDirectoryHelper));
			}

			this.validation = validation;
			this.dataAccess = dataAccess;
			this.hostGroupDataAccess = hostGroupDataAccess;
			this.activeDirectoryHelper = activeDirectoryHelper;
		}

		/// <summary>
		/// Pages default to skip 0 and take 1000. Only NetCimDataAccessException passes through
		/// unchanged; any other exception, including other NetCimException types, is wrapped.
		/// </summary>
		public ListResult<PermissionProfile> ListPermissionProfiles(
			PermissionProfileFilter filter = null,
			IEnumerable<OrderDefinition<PermissionProfilePropertyName>> orderDefinitions = null,
			int skip = 0,
			int take = 1000)
		{
			try
			{
				var listResult = dataAccess.ListPermissionProfiles(filter, orderDefinitions, skip, take);

				// Resolve account objects from sids
				ResolveSids(listResult.Items);

				return new ListResult<PermissionProfile>
				{
					Items = listResult.Items,
					NumItemsFiltered = listResult.NumItemsFiltered,
					NumItemsTotal = listResult.NumItemsTotal,
				};
			}
			catch (NetCimDataAccessException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new NetCimException("An unexpected exception occurred.", e);
			}
		}

		public PermissionProfile GetPermissionProfile(int id)
		{
			try
			{
				this.validation.ValidateGetPermissionProfile(id);

				// Validation runs first, so an invalid id fails before the data store is read.
				var result = dataAccess.GetPermissionProfile(id);

				// Resolve account object from sid
				result.Account = this.activeDirectoryHelper.FindAccountBySid(result.SID);

				return result;
			}
			catch (NetCimException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new NetCimException("An unexpected exception occurred.", e);
			}
		}

		public int AddPermissionProfile(PermissionProfileAttributes attributes)
		{
			if (attributes is null)
			{
				throw new ArgumentNullException(nameof(attributes));
			}

			try
			{
				this.validation.ValidateAddPermissionProfile(attributes);

				// The cache is cleared only after the insert returns; if validation or the insert
				// throws, the cache is left untouched.
				var result = dataAccess.AddPermissionProfile(attributes);

				// Clear cache
				Cache.Instance.Clear();

				return result;
			}
			catch (NetCimException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new NetCimException("An unexpected exception occurred.", e);
			}
		}

		public bool UpdatePermissionProfile(int id, PermissionProfileAttributes attributes)
		{
			if (attributes is null)
			{
				throw new ArgumentNullException(nameof(attributes));
			}

			try
			{
				this.validation.ValidateUpdatePermissionProfile(id, attributes);

				var result = dataAccess.UpdatePermissionProfile(id, attributes);

				if (result)
				{
					// Clear cache - only if a value has been updated in db
					Cache.Instance.Clear();
				}

				return result;
			}
			catch (NetCimException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new NetCimException("An unexpected exception occurred.", e);
			}
		}

		/// <summary>
		/// Validation precedes the delete; the cache is cleared only after the delete returns
		/// without throwing.
		/// </summary>
		public void DeletePermissionProfile(int id)
		{
			try
			{
				this.validation.ValidateDeletePermissionProfile(id);

				dataAccess.DeletePermissionProfile(id);

				// Clear cache
				Cache.Instance.Clear();
			}
			catch (NetCimException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new NetCimException("An unexpected exception occurred.", e);
			}
		}

		public Account CheckAccountName(string accountName)
		{
			try
			{
				return this.activeDirectoryHelper.CheckAccountName(accountName);
			}
			catch (NetCimException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new NetCimException("An unexpected exception occurred.", e);
			}
		}

		public Account FindAccountBySid(string sid)
		{
			try
			{
				return this.activeDirectoryHelper.FindAccountBySid(sid);
			}
			catch (NetCimException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new NetCimException("An unexpected exception occurred.", e);
			}
		}

		public ICollection<Account> FindAccounts(string searchValue, int resultLimit)
		{
			try
			{
				// ToList forces the deferred sort and Take inside this try, so errors raised while
				// enumerating are wrapped here and not in the caller.
				return this.activeDirectoryHelper.FindAccounts(searchValue, resultLimit).ToList();
			}
			catch (NetCimException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new NetCimException("An unexpected exception occurred.", e);
			}
		}

		public Role GetRolesForUser()
		{
			try
			{
				// Currently roles are fetched from db for every user on every request
				// Meaning a change within the role profile
				// (e.g. add of a new device type) has immediate effect for the user.

				Role roles = Role.NoRole;
				// Calls without a current claims principal get Role.NoRole instead of an error.
				if (System.Security.Claims.ClaimsPrincipal.Current != null)
				{
					Log.DebugFormat("Get roles for current user: {0}", System.Security.Claims.ClaimsPrincipal.Current.Identity.Name);
					// The current principal's claims are passed to the data access layer, which
					// computes the role value from them.
					roles = this.dataAccess.GetRolesForUser(System.Security.Claims.ClaimsPrincipal.Current.Claims);
				}
				else
				{
					Log.Warn("No claims principal available. No roles are assigned");
				}

				return roles;
			}
			catch (NetCimDataAccessException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new NetCimException("An unexpected exception occurred.", e);
			}
		}

		/// <summary>
		/// Not wrapped in try, so exceptions from ListHostGroups, GetRolesForUser or
		/// HasUserAccessToAllHostGroups reach the caller unchanged. Host groups are read unfiltered
		/// from offset 0 up to Int32.MaxValue and sorted by name; only their names are kept, as a
		/// deferred Select over the fetched items.
		/// </summary>
		public UserPermissionProfile GetUserPermissionProfile()
		{
			var listResult = this.hostGroupDataAccess.ListHostGroups(null, new List<OrderDefinition <HostGroupPropertyName>> { new OrderDefinition <HostGroupPropertyName> { PropertyName = HostGroupPropertyName.Name, SortOrder = SortOrder.Ascending } }, 0, Int32.MaxValue);

			return new UserPermissionProfile()
			{
				Role = this.GetRolesForUser(),
				HostGroupNames = listResult.Items.Select(x => x.Name),
				HasAccessToAllHostGroups = this.dataAccess.HasUserAccessToAllHostGroups()
			};
		}

		/// <summary>
		/// The sids query is deferred and is enumerated by FindAccountsBySids as often as that
		/// method walks it. Each account is matched to its profile by exact SID string. Profiles
		/// with no match keep their existing Account. If two profiles share a SID, SingleOrDefault
		/// throws, and ListPermissionProfiles wraps that exception. When a SID is found in both
		/// contexts, the later domain account overwrites the machine one.
		/// </summary>
		private void ResolveSids(ICollection<PermissionProfile> profiles)
		{
			var sids = profiles.Select(p => p.SID);

			foreach (var account in this.activeDirectoryHelper.FindAccountsBySids(sids))
			{
				var profile = profiles.SingleOrDefault(p => p.SID == account.Sid);

				if (profile != null)
				{
					profile.Account = account;
				}
			}
		}

	}
}
