/*
 * Forwards the single IServerRuntimeManager call, GetRuntimeData, to a wrapped instance set at
 * construction, routing it through ExecuteFunction inherited from AbstractManager.
 */
namespace Velvenor.NetCim6.Client {
	using System;
	using Velvenor.NetCim6.Common.ServerRuntimeManagement;


	internal class ServerRuntimeManager : AbstractManager, IServerRuntimeManager {

		private readonly IServerRuntimeManager manager;

		public ServerRuntimeManager(IServerRuntimeManager manager) {
			if (manager == null)
				throw new ArgumentNullException("manager");

			this.manager = manager;
		}

		#region IServerRuntimeManager Members

		public RuntimeData GetRuntimeData() {
			return ExecuteFunction(() => this.manager.GetRuntimeData());
		}

		#endregion

	}
}
