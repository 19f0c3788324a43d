/*
 * Saves the pending task queue when a task requests a reboot. It serializes the queue to
 * taskQueue.dmp in the config directory, the file RestoreDataState later reads back to resume the
 * sequence. A failure is logged and passed to ClosingState as an Error; success passes a null
 * error.
 */
using System;
using System.IO;
using System.Reflection;
using log4net;

namespace Velvenor.NetCim6.OsdHandler.Core {
	public class RebootTaskSequenceState: AbstractState {
		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		private readonly ITaskQueue taskQueue;

		public RebootTaskSequenceState(ITaskQueue taskQueue)
			: base(State.RebootTaskSequence) {
			if (taskQueue == null) {
				throw new ArgumentNullException("taskQueue");
			}

			this.taskQueue = taskQueue;
		}

		protected override AbstractState DoNext(IHandlerEnvironment environment) {
			Error error = null;
			try {
				var dumpFilePath = Path.Combine(environment.ConfigDirectoryPath, "taskQueue.dmp");

				using (var stream = environment.FileSystemHelper.CreateNewFile(dumpFilePath)) {
					taskQueue.Serialize(stream);
				}
			} catch (Exception e) {
				Log.Error("Error while serializing task queue", e);
				error = new Error { Message = "Error while serializing task queue", Exception = e };
			}

			return new ClosingState(error);
		}
	}
}
