using System;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;

using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.Common.HostRuntimeManagement;

namespace Velvenor.NetCim6.OsdHandler.Core {
	/// <summary>
	/// State-Klasse für das Wiederherstellen des letzten Zustands.
	/// </summary>
	public class RestoreDataState: AbstractState {
		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		public RestoreDataState()
            : base(State.RestoreData) {
		}

		public DeploymentJob CurrentDeploymentJob {
			get;
			private set;
		}

		public string PackagePath {
			get;
			private set;
		}

		public bool SequencesAreComplete {
			get;
			private set;
		}

        /// <summary>
        /// Resumes a task queue dumped before a reboot, or falls back to fetching the job state or
        /// the full deployment job.
        /// </summary>
        protected override AbstractState DoNext(IHandlerEnvironment environment) {
			AbstractState next;

            try {
				var currentDeploymentJob = environment.StorageManager.GetCurrentDeploymentJob();
				CurrentDeploymentJob = currentDeploymentJob;
				PackagePath = environment.PackageDirectoryPath;
				var deploymentSequenceStates = environment.StorageManager.GetDeploymentSequenceStates();
				// True only when no sequence state is false, which includes an empty set of
				// states.
				SequencesAreComplete = !deploymentSequenceStates.Values.Any(x => x == false);

				var taskQueueFilePath = Path.Combine(environment.ConfigDirectoryPath, "taskQueue.dmp");

				if (environment.FileSystemHelper.FileExists(taskQueueFilePath)) {
					ITaskQueue taskQueue = null;
					try {
						using (var stream = environment.FileSystemHelper.OpenFile(taskQueueFilePath)) {
							taskQueue = TaskQueue.Deserialize(stream);
						}
					} catch (Exception e) {
						Log.Error("Error while deserializing task queue", e);
					}

					// A queue that cannot be read is left on disk and the full deployment job is
					// fetched again.
					if (taskQueue != null) {
						try {
							environment.FileSystemHelper.DeleteFile(taskQueueFilePath);
						} catch (Exception e) {
							Log.Error("Error while deleting task queue dump", e);
						}

						// The dump must be gone before the queue is resumed; if it stayed, every
						// later start would run the same tasks again.
						if (!environment.FileSystemHelper.FileExists(taskQueueFilePath)) {
							
							//--------------------------------------------------------------------------
							// validieren dass der Job noch aktiv ist
							// manchmal passiert es, dass sich rapid recovery aufhängt z.B. bei der Figuration, wenn der Server/ Bootshare 
							// nicht mehr erreichbar ist und der Job abgebrochen wurde. Dann bootet die Maschinen aber die bios boot files
							// liegen weiterhin im dem config Verzeichnis und es macht imaex.exe /continue-job und macht weitermit der Konfiguration
							// obwohl der Job nicht funktionieren führ die. deshalb muss er hier abgefangen werden
							if (environment.ExecContext == ExecContext.WinPE) {
								try {
									Log.Debug("Check job already active");
									var state = environment.HostRuntimeManager.GetHostJobState(currentDeploymentJob.JobID);
									if (state == null || state != HostJobState.Running) {
										Log.Debug("Job no longer exists or has been canceled, get next job.");
										next = new GetJobState(currentDeploymentJob);
									} else {
										Log.Debug("Job already active, continue job");
										next = new RunTaskSequenceState(taskQueue, currentDeploymentJob.HostID, currentDeploymentJob.HostName, currentDeploymentJob.JobName, currentDeploymentJob.Shutdown);
									}
								} catch (Exception ex) {
									// If the server check throws, the job is resumed anyway, so an
									// unreachable server does not stop a running deployment.
									Log.Warn("Check job already active failed, continue job", ex);
									next = new RunTaskSequenceState(taskQueue, currentDeploymentJob.HostID, currentDeploymentJob.HostName, currentDeploymentJob.JobName, currentDeploymentJob.Shutdown);
								}

							} else {
								next = new RunTaskSequenceState(taskQueue, currentDeploymentJob.HostID, currentDeploymentJob.HostName, currentDeploymentJob.JobName, currentDeploymentJob.Shutdown);
							}
						} else {
							Log.Error("Error while restoring task queue");
							next = new GetFullDeploymentJobState();
						}
					} else {
						Log.Error("Error while reading task queue");
						next = new GetFullDeploymentJobState();
					}
				} else {
					next = new GetJobState(currentDeploymentJob);
				}
			} catch (Exception e) {
				Log.Error("Error while reading deployment config", e);
				next = new GetFullDeploymentJobState();
			}

			// Nur bei GetJob muss KEIN LogAgent gestartet werden.
			if (!(next is GetJobState)) {
				environment.LogAgent.Start(environment.SMBiosGuid);
			}

			return next;
		}
	}
}
