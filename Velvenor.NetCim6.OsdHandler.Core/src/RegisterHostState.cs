using System;
using System.Threading;
using System.Reflection;
using log4net;

namespace Velvenor.NetCim6.OsdHandler.Core {
    /// <summary>
    /// Wenn der Benutzer register Ausgewählt hat.
    /// zustand kommt aus dem Initialisierungs-Status wobei OnSuccess aufgerufen wird
    /// </summary>
    public class RegisterHostState : AbstractState {
		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
		private readonly string netCimServerHostName;
		private readonly int netCimServerPort;
		private readonly Guid smBiosGuid;

		private readonly ManualResetEvent manualResetEvent;
		private bool startDeployment;

		public RegisterHostState(string netCimServerHostName, int netCimServerPort, Guid smBiosGuid)
			: base(State.RegisterHost) {
			this.netCimServerHostName = netCimServerHostName;
			this.netCimServerPort = netCimServerPort;
			this.smBiosGuid = smBiosGuid;
			this.manualResetEvent = new ManualResetEvent(false);
		}

		// -------------------- Properties ------------------------------
		public string NetCimServerHostName {
			get { return netCimServerHostName; }
		}

		public int NetCimServerPort {
			get { return netCimServerPort; }
		}

		public Guid SMBiosGuid {
			get { return smBiosGuid; }
		}

		// -------------------- Methoden --------------------------------
		/// <summary>
		/// Wechselt aus dem Registrierungszustand des Hosts in den Nachfolgezustand (GetFullDeploymentJob oder Closing)
		/// </summary>
		/// <param name="startDeployment">Noch einmal von vorn, z. B. über den Menu-Dialog.</param>
		public void Continue(bool startDeployment) {
			this.startDeployment = startDeployment;
			this.manualResetEvent.Set();
		}

		// -------------------- Überschriebene Methoden -----------------
		protected override AbstractState DoNext(IHandlerEnvironment environment) {
			// Both are reset first so an earlier Continue call does not decide this run.
			startDeployment = false;
			manualResetEvent.Reset();

			// Warten bis die Registrierung abgeschlossen ist
			manualResetEvent.WaitOne();

			return startDeployment ? (AbstractState) new GetFullDeploymentJobState() : new ClosingState(null, null, true);
		}		
	}
}
