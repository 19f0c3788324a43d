using log4net;
using Velvenor.NetCim6.Common.LogManagement;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;

namespace Velvenor.NetCim6.Agent.Core
{
    /// <summary>
    /// Background thread that sends buffered log entries to the server in batches, one cycle per
    /// checkInterval seconds.
    /// </summary>
    public class BufferedLogAgent : IBufferedLogAgent
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ILogSource logSource;
        private readonly IRemoteLogManager logManager;
        private readonly string userName;
        /// <summary>
        /// Seconds; it must be greater than 0.
        /// </summary>
        private readonly int checkInterval;
        private volatile bool terminated;
        private Thread thread;

        public BufferedLogAgent(ILogSource logSource, IRemoteLogManager logManager, string userName, int checkInterval)
        {
            if (logSource == null)
            {
                throw new ArgumentNullException("logSource");
            }

            if (logManager == null)
            {
                throw new ArgumentNullException("logManager");
            }

            // Empty strings are also rejected, with ArgumentNullException.
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException("userName");
            }

            if (checkInterval <= 0)
            {
                throw new ArgumentException("checkInterval must be greater than 0");
            }

            this.logSource = logSource;
            this.logManager = logManager;
            this.userName = userName;
            this.checkInterval = checkInterval;

            terminated = false;
            thread = null;
        }

        public void Start(Guid biosGuid)
        {
            if (thread == null)
            {
                terminated = false;

                // The thread is a foreground thread, so it keeps the process alive until Stop is
                // called. Calling Start again while it runs does nothing.
                thread = new Thread(Execute);
                thread.Start(biosGuid);

                Log.Debug("Started");
            }
        }

        /// <summary>
        /// Stop the agent thread gracefully. The thread is stopped latest after the next check interval or if the buffer is empty.
        /// </summary>
        /// <param name="secondsToSleepBeforeStop">Specifies how long to sleep before stopping the agent thread.
        /// The thread is stopped early if the log buffer is empty.</param>
        public void Stop(int secondsToSleepBeforeStop)
        {
            if (thread != null)
            {
                Log.Debug("Stopping...");
                // Lets pending entries drain for up to that many seconds, stopping early once
                // Count is 0. Count also returns 0 when its query fails.
                Wait(secondsToSleepBeforeStop);
                terminated = true;
                // Block until the thread terminates
                thread.Join();
                thread = null;
                // Resetting both fields allows Start to be called again.
                terminated = false;

                Log.Debug("Stopped");
            }
        }

        private void Wait(int secondsToSleepBeforeStop)
        {
            for (; secondsToSleepBeforeStop > 0; secondsToSleepBeforeStop--)
            {
                if (logSource.Count <= 0)
                {
                    break;
                }

                Thread.Sleep(1000);
            }
        }

        private void Execute(object parameterObject)
        {
            var biosGuid = (Guid)parameterObject;
            while (!terminated)
            {
                // Keeping the current time local
                DateTime currentTime = DateTime.UtcNow;

                // The cutoff is the newest Date among up to 5000 rows, which bounds each batch. It
                // is null when the table is empty or the query fails, and then the cycle sends
                // nothing.
                DateTime? latestPossibleDate = logSource.LatestLogDate;
                if (latestPossibleDate.HasValue)
                {
                    IEnumerable<LogEntryAttributes> logEntries = logSource.ListLogEntries(latestPossibleDate.Value);
                    if (logEntries.Any())
                    {
                        // Sending the current clock time, in case the agent clock is out of sync.
                        DateTime currentLocalTime = DateTime.Now;
                        // Kind is set to Unspecified so the agent's wall-clock time is sent
                        // without a UTC offset.
                        DateTime currentUnspecifiedTime = new DateTime(currentLocalTime.Year, currentLocalTime.Month, currentLocalTime.Day, currentLocalTime.Hour, currentLocalTime.Minute, currentLocalTime.Second, currentLocalTime.Millisecond, DateTimeKind.Unspecified);
                        try
                        {
                            logManager.AddLogEntriesByGuid(logEntries, currentUnspecifiedTime, biosGuid, userName);
                            // Deletion uses the same cutoff as the list, and runs only after the
                            // send succeeded.
                            logSource.DeleteOldLogEntries(latestPossibleDate.Value);
                        }
                        catch (Exception)
                        {
                            // RemoteLogManager has logged the failure; the entries stay and are
                            // sent again in the next cycle.
                        }
                    }
                }

                // Check if wee need to sleep before the process is repeated.
                TimeSpan processTime = DateTime.UtcNow - currentTime;
                // Example: checkInterval 10 and 2,500 ms of processing gives 10000 - 2500 = 7,500
                // ms of sleep. If processing takes longer than the interval, the next cycle starts
                // at once.
                int millisecondsSleep = checkInterval * 1000 - (int)processTime.TotalMilliseconds;
                if (!terminated && millisecondsSleep > 0)
                {
                    Thread.Sleep(millisecondsSleep);
                }
            }
        }
    }
}
