using System;
using log4net;
using System.Reflection;

namespace Velvenor.NetCim6.OsdHandler.Core {
    /// <summary>
    /// Runs the queued tasks in order, raising start, progress and completion events for each,
    /// until the queue is empty, a task fails or a task asks for a reboot.
    /// </summary>
    public class RunTaskSequenceState: AbstractState {
		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		#region Felder

		private readonly ITaskQueue taskQueue;
		private readonly int? hostID;
		private readonly string jobName;
		private readonly bool shutdown;
		private readonly string hostName;

		#endregion

		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="taskQueue">Die ausführbare Taskqueue.</param>
		/// <param name="hostID">Die ID des Ziel-Hosts.</param>
		/// <param name="hostName">Der Name des Hosts.</param>
		/// <param name="jobName">Der Name des Job.</param>
		/// <param name="shutdown">Gibt an, ob der Ziel-Host abgeschaltet werden soll.</param>
		/// <exception cref="ArgumentNullException">Wird geworfen, wenn taskQueue null ist.</exception>
		public RunTaskSequenceState(ITaskQueue taskQueue, int? hostID, string hostName, string jobName, bool shutdown): base(State.RunTaskSequence) {
			if (taskQueue == null) {
				throw new ArgumentNullException("taskQueue");
			}

			this.taskQueue = taskQueue;
			this.hostID = hostID;
			this.hostName = hostName;
			this.jobName = jobName;
			this.shutdown = shutdown;
		}

		#region Ereignisse

		/// <summary>
		/// Wird ausgelöst, wenn eine Task gestartet wird.
		/// </summary>
		public event EventHandler<StartTaskEventArgs> StartTask;

		/// <summary>
		/// Wird ausgelöst, wenn eine Task abgeschlossen wird.
		/// </summary>
		public event EventHandler<TaskCompletedEventArgs> TaskCompleted;

		/// <summary>
		/// Wird ausgelöst, wenn eine Task den Fortschritt mitteilt.
		/// </summary>
		public event EventHandler<TaskProgressChangedEventArgs> TaskProgressChanged;

		/// <summary>
		/// Liefert den Namen des gerade ausgeführten Jobs.
		/// </summary>
		public string JobName {
			get { return jobName; }
		}

		/// <summary>
		/// Liefert die Taskqueue.
		/// </summary>
		public ITaskQueueReader ITaskQueue {
			get { return taskQueue; }
		}

        public FirmwareType FirmwareType { get; private set; }

        public string HostName {
			get { return hostName; }
		}

		#endregion

		#region Implementierung von TaskState

		protected override AbstractState DoNext(IHandlerEnvironment environment) {
			AbstractState nextState = null;

			// Firmware type and volume paths are set on the environment before the first task
			// runs, because tasks run with that environment.
			if (taskQueue.HasTasksToExecute) { 
				// Volume-Konfiguration laden und im Environment aktualisieren
				this.FirmwareType = environment.ScriptEnvironment.GetFirmwareType(environment.ExecContext);
				environment.FirmwareType = this.FirmwareType; 
				var volumeConfiguration = environment.ScriptEnvironment.LoadVolumeConfiguration(environment.FirmwareType, environment.ExecContext);
				environment.BootVolumeRootPath = volumeConfiguration.BootVolumeRootPath; 
				environment.NetCimVolumeRootPath = volumeConfiguration.NetCimVolumeRootPath;
				environment.NetCimRootDirectoryPath = volumeConfiguration.NetCimRootDirectoryPath;
                environment.NetCimRootDirectoryRealPath = volumeConfiguration.NetCimRootDirectoryRealPath;

                // Die nächste Task starten
                AbstractTask currentTask = taskQueue.NextTask();
				while (currentTask != null && nextState == null) {
					if (StartTask != null) {
						StartTask(this, new StartTaskEventArgs { Task = currentTask });
					}

					// The handler is removed after each task so tasks that are reused later do not
					// keep raising progress events on this state.
					currentTask.ProgressChanged += ProgressChanged;
					TaskResult taskResult = currentTask.Exec(environment);
					currentTask.ProgressChanged -= ProgressChanged;

					// An empty or null error message counts as success; any text at all counts as
					// failure.
					bool success = string.IsNullOrEmpty(taskResult.ErrorMessage);

					// The task is marked complete before the reboot check, so the queue saved next
					// does not hold that task again.
					taskQueue.CompleteTask(currentTask, success);

					if (TaskCompleted != null) {
						TaskCompleted(this, new TaskCompletedEventArgs { Task = currentTask, Completed = success });
					}
					
					if (success) {
						if (taskResult.RebootRequired) { // Neustart notwendig?
							// Stops the loop; the remaining tasks are saved and run after the
							// restart.
							nextState = new RebootTaskSequenceState(taskQueue);
						} else {
							currentTask = taskQueue.NextTask();
						}
					} else {
						Log.Error(string.Format("Error while running task sequence: '{0}'", taskResult.ErrorMessage));
						var error = new Error { Message = string.Format("Error while running task sequence: '{0}'", taskResult.ErrorMessage) };
						nextState = new CompleteTaskSequenceState(hostID, error, shutdown);
					}
				}
			}			
			
			// Reaching this point with no next state means the queue had no tasks left to run, so
			// the sequence is completed without an error.
			if (nextState != null) {
				return nextState;
			}

			return new CompleteTaskSequenceState(hostID, null, shutdown);
		}

		/// <summary>
		/// Passes a task's progress on to subscribers, with this state as the sender and the task
		/// attached.
		/// </summary>
		void ProgressChanged(object sender, ProgressChangedEventArgs e) {
			if (TaskProgressChanged != null) {
				TaskProgressChanged(this, new TaskProgressChangedEventArgs {
					Task = sender as AbstractTask,
					TotalTaskSteps = e.TotalTaskSteps, 
					TaskStepNumber = e.TaskStepNumber,
					Percentage = e.Percentage,
					Message = e.Message,
					ExtendedValues = e.ExtendedValues
				});
			}
		}

		#endregion
	}
}
