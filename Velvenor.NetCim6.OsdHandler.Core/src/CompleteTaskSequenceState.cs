/*
 * Final step of a task sequence run, entered from RunTaskSequenceState with a null error after all
 * tasks succeeded or with an error after a failed task. On success it empties the bin and temp
 * directories; on error it removes the Windows setup hook when running inside Windows setup.
 * Either way it hands hostID, error and shutdown unchanged to ClosingState.
 */
using System;
using log4net;
using System.IO;
using System.Reflection;

namespace Velvenor.NetCim6.OsdHandler.Core {
	public class CompleteTaskSequenceState : AbstractState {
		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		#region Fields
		
		private readonly int? hostID;
		private readonly Error error;
		private readonly bool shutdown;

		#endregion

		public CompleteTaskSequenceState(int? hostID, Error error, bool shutdown): base(State.CompleteTaskSequence) {
			this.hostID = hostID;
			this.error = error;
			this.shutdown = shutdown;
		}

		#region Properties

		public int? HostID {
			get { return hostID; }
		}

		public Error Error {
			get { return error; }
		}

		public bool Shutdown {
			get { return shutdown; }
		}

		#endregion

		protected override AbstractState DoNext(IHandlerEnvironment environment) {
			if (error == null) {
				// Bin-Verzeichnis löschen.
				try {
					// Each cleanup has its own try block, so a failure in the bin directory is
					// only logged and the temp directory is still cleaned.
					var binDirectoryPath = environment.BinDirectoryPath;
					environment.FileSystemHelper.CleanDirectory(binDirectoryPath);                    
					Log.DebugFormat("Clean directory successfully done. Path:'{0}'", binDirectoryPath);
				} catch (Exception ex) {
					Log.Warn("Clean directory failed", ex);
				}
                // Temp-Verzeichnis löschen
                try {
                    var tempDirectoryPath = environment.TempDirectoryPath;
                    environment.FileSystemHelper.CleanDirectory(tempDirectoryPath);
                    Log.DebugFormat("Clean directory successfully done. Path:'{0}'", tempDirectoryPath);
                } catch (Exception ex) {
                    Log.Warn("Clean directory failed", ex);
                }
            } else { // Aufräumarbeiten
				if (environment.ExecContext == ExecContext.WindowsSetupSuccess || environment.ExecContext == ExecContext.WindowsSetupError) {
					// Builds the system drive root with a trailing backslash, for example "C:\"
					// when %SystemDrive% expands to "C:".
					var disableOffline = string.Format("{0}\\", Environment.ExpandEnvironmentVariables("%SystemDrive%"));
					environment.ScriptEnvironment.RemoveOSSetupHook(disableOffline, false);
				}
			}

			// Wechsel in den Zustand ClosingState
			return new ClosingState(hostID, error, shutdown);
		}
	}
}
