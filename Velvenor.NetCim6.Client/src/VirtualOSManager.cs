/*
 * Forwards each IVirtualOSManager call for listing, reading, adding, updating and deleting virtual
 * operating systems to the same-named method on a wrapped instance set at construction, through
 * ExecuteFunction or, for the void DeleteVirtualOS, ExecuteAction from AbstractManager.
 */
namespace Velvenor.NetCim6.Client {
	using System;
	using Velvenor.NetCim6.Common;
	using Velvenor.NetCim6.Common.VirtualOSManagement;
	using System.Collections.Generic;

	internal class VirtualOSManager : AbstractManager, IVirtualOSManager {

		private readonly IVirtualOSManager manager;

		public VirtualOSManager(IVirtualOSManager manager) {
			if (manager == null)
				throw new ArgumentNullException("manager");

			this.manager = manager;
		}

		public ListResult<VirtualOS> ListVirtualOperatingSystems(VirtualOSFilter filter = null, IEnumerable<OrderDefinition<VirtualOSPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000) {
			return ExecuteFunction(() => this.manager.ListVirtualOperatingSystems(filter, orderDefinitions, skip, take));
		}

		public VirtualOS GetVirtualOS(int id) {
			return ExecuteFunction(() => this.manager.GetVirtualOS(id));
		}

		public int AddVirtualOS(VirtualOSAttributes attributes) {
			return ExecuteFunction(() => this.manager.AddVirtualOS(attributes));
		}

		/// <summary>
		/// The optional versions and overrideVersionFrom are passed on unchanged, null included, so
		/// the inner manager decides what their absence means.
		/// </summary>
		public bool UpdateVirtualOS(int id, VirtualOSAttributes attributes, IEnumerable<VirtualOSVersionAttributes> versions = null, int? overrideVersionFrom = null) {
			return ExecuteFunction(() => this.manager.UpdateVirtualOS(id, attributes, versions, overrideVersionFrom));
		}

		public void DeleteVirtualOS(int id) {
			ExecuteAction(() => this.manager.DeleteVirtualOS(id));
		}
	}
}
