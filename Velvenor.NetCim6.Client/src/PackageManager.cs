/*
 * Exposes package operations by forwarding each IPackageManager call to the same-named method on a
 * wrapped IPackageManager, passing the call as a lambda to ExecuteFunction from AbstractManager.
 * The wrapped instance is set once at construction.
 */
namespace Velvenor.NetCim6.Client {
	using System;
	using System.Collections.Generic;
	using Velvenor.NetCim6.Common;
	using Velvenor.NetCim6.Common.PackageManagement;

	internal class PackageManager : AbstractManager, IPackageManager {
		private readonly IPackageManager manager;

		public PackageManager(IPackageManager manager) {
			// Rejecting null here means the forwarding lambdas can dereference the field without
			// checks.
			if (manager == null)
				throw new ArgumentNullException("manager");

			this.manager = manager;
		}

		#region IPackageManager Members

		public string CreatePackage() {
			return ExecuteFunction(() => this.manager.CreatePackage());
		}

		public string GetPackageSourcePath(string packageID) {
			return ExecuteFunction(() => this.manager.GetPackageSourcePath(packageID));
		}

		/// <summary>
		/// These defaults take effect only for callers typed as this class; calls made through
		/// IPackageManager use the interface's defaults, and the inner call always receives
		/// explicit values.
		/// </summary>
		public ListResult<Package> ListPackages(PackageFilter filter = null, IEnumerable<OrderDefinition<PackagePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000) {
			return ExecuteFunction(() => this.manager.ListPackages(filter, orderDefinitions, skip, take));
		}

		public Package GetPackage(string packageID) {
			return ExecuteFunction(() => this.manager.GetPackage(packageID));
		}

		public IEnumerable<Package> UpdatePackages(params string[] packageIDs) {
			return ExecuteFunction(() => this.manager.UpdatePackages(packageIDs));
		}

		public ResourceSummary GetPackageResourceSummary(String packageID, int revision) {
			return ExecuteFunction(() => this.manager.GetPackageResourceSummary(packageID, revision));
		}

		public int CleanupPackages() {
			return ExecuteFunction(() => this.manager.CleanupPackages());
		}

		#endregion
	}
}
