using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using log4net;

using Velvenor.NetCim6.Common.HostRuntimeManagement;

namespace Velvenor.NetCim6.OsdHandler.Core {
	/// <summary>
	/// Zustand der aktiviert wird, sobald das Recovery-Menü angezeigt und erwartet werden soll.
	/// </summary>
	public class ShowRecoveryMenuState : AbstractState {
		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		private readonly DeploymentJob currentDeploymentJob;
		private readonly bool offline;        
		
		private readonly ManualResetEvent manualResetEvent;
		private IHandlerEnvironment environment;
		private string sequenceName;

		/// <summary>
		/// The event starts unset; DoNext blocks on it until a sequence is chosen from outside.
		/// </summary>
		public ShowRecoveryMenuState(DeploymentJob currentDeploymentJob, bool offline) : base(State.ShowRecoveryMenu) {
			if (currentDeploymentJob == null) {
				throw new ArgumentNullException("currentDeploymentJob");
			}
			this.currentDeploymentJob = currentDeploymentJob;
			this.offline = offline;
			manualResetEvent = new ManualResetEvent(false);
		}

		// -------------------- Properties ------------------------------

		/// <summary>
		/// Liefert den aktuellen Deployment-Job.
		/// </summary>
		public DeploymentJob CurrentDeploymentJob {
			get { return currentDeploymentJob; }
		}

		/// <summary>
		/// Gibt an, ob offline gearbeitet wird.
		/// </summary>
		public bool Offline {
			get { return offline; }
		}

		// -------------------- Methoden --------------------------------
		
		/// <summary>
		/// Wird von imaEX aufgerufen, um die temporäre Boot-Sequenz festzulegen.
		/// </summary>		
		/// <remarks>Diese Methode wird von imaEX mittels C# Remoting aufgerufen.</remarks>
		public void SetTemporaryBootSequence(int sequenceID) {
			// SingleOrDefault throws if two sequences share the same ID.
			var sequenceConfig = currentDeploymentJob.Sequences.SingleOrDefault(x => x.ID == sequenceID);
			if (sequenceConfig == null) {
				throw new ArgumentException("Invalid sequenceID");
			}

			sequenceName = sequenceConfig.Name;
			manualResetEvent.Set();
		}

		/// <summary>
		/// Startet die Wiederherstellung einer Image-Sequenz.
		/// </summary>
		/// <param name="sequenceID">Die ID der Sequenz.</param>
		/// <returns>True, wenn die Wiederherstellung erfolgreich gestartet wurde. Ansonsten false.</returns>
		/// <remarks>Diese Methode wird von imaEX mittels C# Remoting aufgerufen.</remarks>
		public bool RecoverSequence(int sequenceID) {
			try {
				var restoreSuccessful = true;
				foreach (var restoreTask in environment.TaskFactory.CreateRapidRecoveryTasks(currentDeploymentJob, new[] { sequenceID })) {
					var taskResult = restoreTask.Exec(environment);
					// Runs every task even after one fails; the result is true only if all of them
					// succeed.
					restoreSuccessful &= string.IsNullOrEmpty(taskResult.ErrorMessage);
				}

				return restoreSuccessful;
			} catch (Exception e) {
				Log.Error("Recover sequence failed", e);
				return false;
			}
		}

		protected override AbstractState DoNext(IHandlerEnvironment environment) {
			// Manuelles Setzen der Sequenz aktivieren.
			environment.ManualProcessing = true;
			manualResetEvent.Reset();

			this.environment = environment;

			// Warten bis eine Sequenz gesetzt wurde.
			manualResetEvent.WaitOne();
			
			// Sequenz temporär als imaEX-Boot-Sequenz setzen, sodass imaEX beim Start gestartet wird			
			return new SetTemporaryBootSequenceState(sequenceName);
		}
	}
}
