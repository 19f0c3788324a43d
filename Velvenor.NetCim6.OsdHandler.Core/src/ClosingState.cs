using System;
using System.IO;
using System.Reflection;
using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.Common.HostRuntimeManagement;
using log4net;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Saves logs, reports job status to the server and hands over to ClosedState; the constructors
    /// differ only in which of host ID, error and shutdown they set.
    /// </summary>
    public class ClosingState : AbstractState
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly int? hostID;

        private readonly Error error;

        private readonly bool shutdown;

        public ClosingState()
            : base(State.Closing)
        {
            hostID = null;
            error = null;
            shutdown = false;
        }

        public ClosingState(Error error)
            : base(State.Closing)
        {
            hostID = null;
            this.error = error;
            shutdown = false;
        }

        public ClosingState(int? hostID, Error error)
            : base(State.Closing)
        {
            this.hostID = hostID;
            this.error = error;
            shutdown = false;
        }

        public ClosingState(int? hostID, Error error, bool shutdown)
            : base(State.Closing)
        {
            this.hostID = hostID;
            this.error = error;
            this.shutdown = shutdown;
        }

        public int? HostID
        {
            get { return hostID; }
        }

        public Error Error
        {
            get { return error; }
        }

        public bool Shutdown
        {
            get { return shutdown; }
        }

        /// <summary>
        /// Each step catches its own errors, so a failed merge, report or copy never stops the move
        /// to ClosedState.
        /// </summary>
        protected override AbstractState DoNext(IHandlerEnvironment environment)
        {
            if (environment.ExecContext == ExecContext.WinPE)
            {
                // Under WinPE the local log in the system root is lost on reboot, so it is carried
                // into the log directory if that directory exists.
                if (environment.FileSystemHelper.DirectoryExists(environment.LogDirectoryPath))
                {
                    string inmLogFilePath = Path.Combine(Environment.ExpandEnvironmentVariables("%SYSTEMROOT%"), "NetCim", "Log", "OsdHandler.log");
                    string netCimLogFilePath = Path.Combine(environment.LogDirectoryPath, "OsdHandler.log");

                    // An existing log there is appended to rather than overwritten, keeping the
                    // history from earlier runs.
                    if (environment.FileSystemHelper.FileExists(netCimLogFilePath))
                    {
                        try
                        {
                            environment.FileSystemHelper.AppendTextFile(netCimLogFilePath, inmLogFilePath);
                            Log.Debug("Log file merged successfully");
                        }
                        catch (Exception exception)
                        {
                            Log.Error("Error while merging log file", exception);
                        }
                    }
                    else
                    {
                        try
                        {
                            environment.FileSystemHelper.CopyFile(inmLogFilePath, netCimLogFilePath);
                            Log.Debug("Log file copied successfully");
                        }
                        catch (Exception exception)
                        {
                            Log.Error("Error while coping log file", exception);
                        }
                    }
                }
            }

            // The job is reported only when a host ID is known; a null error means Succeeded,
            // anything else Failed.
            if (hostID != null)
            {
                var hostJobState = error == null ? HostJobState.Succeeded : HostJobState.Failed;

                try
                {
                    environment.HostRuntimeManager.CompleteHostJob((int)hostID, hostJobState);
                }
                catch (Exception exception)
                {
                    Log.Error("Error while completing job", exception);
                }
            }

            // The log agent gets 10 units to drain when running unattended and none in manual
            // mode.
            int remainingTime = 0;
            if (!environment.ManualProcessing)
            {
                remainingTime = 10;
            }
            // The agent must be stopped before the database file is copied so that the copy holds
            // all buffered entries.
            environment.LogAgent.Stop(remainingTime);

            if (environment.ExecContext == ExecContext.WinPE && !environment.ManualProcessing && environment.FileSystemHelper.DirectoryExists(environment.LogDirectoryPath))
            {
                string inmDatabaseFilePath = Path.Combine(Environment.ExpandEnvironmentVariables("%SYSTEMROOT%"), "NetCim", "Log", "OsdHandler.sdf");
                string netCimDatabaseFilePath = Path.Combine(environment.LogDirectoryPath, "OsdHandler.sdf");
                // An existing database is never overwritten; the next free numbered name is used,
                // for example OsdHandler_001.sdf, then OsdHandler_002.sdf if that one exists.
                if (environment.FileSystemHelper.FileExists(netCimDatabaseFilePath))
                {
                    int databaseBackupIndex = 1;
                    netCimDatabaseFilePath = Path.Combine(environment.LogDirectoryPath, string.Format("OsdHandler_{0:000}.sdf", databaseBackupIndex));
                    while (environment.FileSystemHelper.FileExists(netCimDatabaseFilePath))
                    {
                        databaseBackupIndex++;
                        netCimDatabaseFilePath = Path.Combine(environment.LogDirectoryPath, string.Format("OsdHandler_{0:000}.sdf", databaseBackupIndex));
                    }
                }

                try
                {
                    Log.DebugFormat("Copy database file {0} to {1}", inmDatabaseFilePath, netCimDatabaseFilePath);
                    environment.FileSystemHelper.CopyFile(inmDatabaseFilePath, netCimDatabaseFilePath);
                    Log.InfoFormat("Database file {0} copied successfully", netCimDatabaseFilePath);
                }
                catch (Exception exception)
                {
                    Log.Error("Copy database file failed", exception);
                }
            }

            // The error and shutdown flag are passed on unchanged whatever happened above.
            return new ClosedState(error, shutdown);
        }
    }
}
