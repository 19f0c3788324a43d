/*
 * Runs rapid recovery for a deployment job and decides which boot path follows. It stops with an
 * error if any stored sequence state is still false. Otherwise it collects the sequences with auto
 * recovery enabled, adds one named by a leftover local recovery job file, and runs the recovery
 * tasks for them. A local recovery file leads straight to booting that sequence; otherwise the
 * recovery menu is shown.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using log4net;

using Velvenor.NetCim6.Common.HostRuntimeManagement;

namespace Velvenor.NetCim6.OsdHandler.Core {
	/// <summary>
	/// Zustand der aktiviert wird, wenn der Zielhost den Status Erfolgreich abgeschlossen hat.
	/// </summary>
	public class RecoverSequenceState: AbstractState {
		private const string LocalRecoveryJobFileNamePrefix = "recover_s";

		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		private readonly DeploymentJob currentDeploymentJob;
		private readonly bool offline;
		
		public RecoverSequenceState(DeploymentJob currentDeploymentJob, bool offline)
			: base(State.RecoverSequence) {
			if (currentDeploymentJob == null) {
				throw new ArgumentNullException("currentDeploymentJob");
			}
			this.currentDeploymentJob = currentDeploymentJob;
			this.offline = offline;
		}        

		protected override AbstractState DoNext(IHandlerEnvironment environment) {
			AbstractState next = null;

			var deploymentSequenceStates = environment.StorageManager.GetDeploymentSequenceStates();
			// Any false value means a sequence was not processed; then all recovery steps below
			// are skipped.
			var anyUnprocessedSequences = deploymentSequenceStates.Values.Any(x => x == false);
			if (anyUnprocessedSequences) {
				next = new ClosingState(new Error {Message = "Sequences not completely processed"});
			}

			if (next == null) {
				var autoRecoverSequences = currentDeploymentJob.Sequences.Where(x => x.AutoRecoveryEnabled).Select(x => x.ID).ToList();
				
				// Prüfen ob eine Rapid-Recovery-Datei im Temp-Verzeichnis vorhanden ist.
				// Dies wäre der Fall, wenn das Image gerade wiederhergestellt wird (offline, also auch imageWriteState)
				// Und der OS-Boot-Agent erneut gestartet wird. Z.b.: Abbruch durch Heartbeat-Timeout.
				
				DeploymentSequenceConfig localRecoverySequence = null;

				// Only the first file matching recover_s* in the temp directory is used.
				var localRecoveryJobFile = environment.FileSystemHelper.GetFiles(environment.TempDirectoryPath, string.Format("{0}*", LocalRecoveryJobFileNamePrefix)).FirstOrDefault();
				if (!string.IsNullOrEmpty(localRecoveryJobFile)) {
					Log.Info("Found local recovery job file");

					var localRecoveryJobFileName = Path.GetFileNameWithoutExtension(localRecoveryJobFile); // E.g. recover_s100000
					var localRecoverySequenceID = 0;
					// Example: recover_s100000.xml becomes recover_s100000 and then 100000. If the
					// rest is not a number, TryParse leaves the ID at 0, and the guard in the next
					// lookup then matches no sequence.
					int.TryParse(localRecoveryJobFileName.Replace(LocalRecoveryJobFileNamePrefix, string.Empty), out localRecoverySequenceID);

					localRecoverySequence = currentDeploymentJob.Sequences.FirstOrDefault(x => localRecoverySequenceID != 0 && x.ID == localRecoverySequenceID);
					
					try {
						Log.DebugFormat("Removing local recovery job file {0}", localRecoveryJobFile);
						// The file is removed whether or not a matching sequence was found, so a
						// successful delete keeps it from being acted on again; a failed delete is
						// only logged.
						environment.FileSystemHelper.DeleteFile(localRecoveryJobFile);
					} catch (Exception e) {
						Log.Warn("Failed to delete local recovery job file", e);
					}
				}

				var hasLocalRecoverySequence = localRecoverySequence != null;
				if (hasLocalRecoverySequence) {
					Log.InfoFormat("Adding sequence {0} '{1}' from local recovery job to auto recovery list", localRecoverySequence.ID, localRecoverySequence.Name);
					// Keeps a sequence from being listed twice when it also has auto recovery
					// enabled.
					if (!autoRecoverSequences.Contains(localRecoverySequence.ID)) {
						autoRecoverSequences.Add(localRecoverySequence.ID);
					}
				}
				
				if (autoRecoverSequences.Any()) {
					var recoverTasks = environment.TaskFactory.CreateRapidRecoveryTasks(currentDeploymentJob, autoRecoverSequences.ToArray());

					foreach (var recoverTask in recoverTasks) {
						var taskResult = recoverTask.Exec(environment);
						// Task errors are only logged and do not change which state follows.
						if (!string.IsNullOrEmpty(taskResult.ErrorMessage)) {
							Log.ErrorFormat("Error while restoring sequence '{0}'", taskResult.ErrorMessage);
						}
					}
				}

				if (hasLocalRecoverySequence) {
					Log.Info("Local recovery job was executed. Directly booting into recovered sequence without enabling the boot menu");

					// SetTemporaryBootSequenceState throws ArgumentException if the sequence name
					// is null or empty.
					next = new SetTemporaryBootSequenceState(localRecoverySequence.Name);
				} else {
					next = new ShowRecoveryMenuState(currentDeploymentJob, offline);
				}
			}

			return next;
		}
	}
}
