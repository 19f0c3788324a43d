/*
 * Forwards each IPermissionManager call, covering permission profiles, account lookup and the
 * caller's roles, to the same-named method on a wrapped instance set once at construction. Calls
 * with results go through ExecuteFunction, and DeletePermissionProfile, which returns nothing,
 * goes through ExecuteAction, both inherited from AbstractManager.
 */
namespace Velvenor.NetCim6.Client {
	using System;
	using System.Collections.Generic;
	using Velvenor.NetCim6.Common;
	using Velvenor.NetCim6.Common.Permission;

	internal class PermissionManager : AbstractManager, IPermissionManager {

		private readonly IPermissionManager manager;

		/// <summary>
		/// A null inner manager is refused up front so every forwarding lambda can use the field
		/// directly.
		/// </summary>
		public PermissionManager(IPermissionManager manager) {
			if (manager == null)
				throw new ArgumentNullException("manager");

			this.manager = manager;
		}

		public int AddPermissionProfile(PermissionProfileAttributes attributes) {
			return ExecuteFunction(() => this.manager.AddPermissionProfile(attributes));
		}

		public Account CheckAccountName(string accountName) {
			return ExecuteFunction(() => this.manager.CheckAccountName(accountName));
		}

		public void DeletePermissionProfile(int id) {
			// The void call is passed to ExecuteAction instead of ExecuteFunction, since it yields
			// no value to return.
			ExecuteAction(() => this.manager.DeletePermissionProfile(id));
		}

		public Account FindAccountBySid(string sid) {
			return ExecuteFunction(() => this.manager.FindAccountBySid(sid));
		}

		public ICollection<Account> FindAccounts(string searchValue, int resultLimit) {
			return ExecuteFunction(() => this.manager.FindAccounts(searchValue, resultLimit));
		}

		public PermissionProfile GetPermissionProfile(int id) {
			return ExecuteFunction(() => this.manager.GetPermissionProfile(id));
		}

		public Role GetRolesForUser() {
			return ExecuteFunction(() => this.manager.GetRolesForUser());
		}

		/// <summary>
		/// These defaults apply only when the caller holds this class type; through
		/// IPermissionManager the interface's defaults apply, and the inner call always gets
		/// explicit arguments.
		/// </summary>
		public ListResult<PermissionProfile> ListPermissionProfiles(PermissionProfileFilter filter = null, IEnumerable<OrderDefinition<PermissionProfilePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000) {
			return ExecuteFunction(() => this.manager.ListPermissionProfiles(filter, orderDefinitions, skip, take));
		}

		public bool UpdatePermissionProfile(int id, PermissionProfileAttributes attributes) {
			return ExecuteFunction(() => this.manager.UpdatePermissionProfile(id, attributes));
		}

		public UserPermissionProfile GetUserPermissionProfile() {
			return ExecuteFunction(() => this.manager.GetUserPermissionProfile());
		}

	}
}
