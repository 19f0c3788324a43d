/*
 * Runs a background thread that periodically moves entries from registered log sources to the
 * server through the log manager. Each pass copies the name-to-source map under a lock and reads
 * each source up to its latest usable date. It sends those entries tagged with the machine GUID
 * and user name, then deletes them from the source. Empty deletable sources are deleted and
 * unregistered after the pass. Stop, like RemoveLogSource, can first poll once per second for
 * sources to drain, then raises the volatile flag that the worker checks between steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Velvenor.NetCim6.Common.LogManagement;
using System.Threading;


namespace Velvenor.NetCim6.OsdHandler.BufferedLogging
{
    public class LogAgent : ILogAgent
    {
        private readonly ILogManager logManager;

        /// <summary>
        /// The user who shall be displayed in log entries if no user is available, e.g.: Terminal 4949
        /// </summary>
        private readonly String userName;

        /// <summary>
        /// Time interval in which log entries will be transferred.
        /// </summary>
        private readonly int transferFrequency;

        /// <summary>
        /// Guarded by locking on the dictionary itself; keyed by name, so adding an existing name
        /// replaces its source.
        /// </summary>
        private readonly IDictionary<String, ILogSource> logSources = new Dictionary<String, ILogSource>();

        /// <summary>
        /// Worker thread; null before Start and again after Stop has joined it.
        /// </summary>
        private Thread thread;

        /// <summary>
        /// True if log agent should stop.
        /// </summary>
        private volatile Boolean isTerminated;

        /// <summary>
        /// Keeps Start from launching a second worker thread until Stop resets it.
        /// </summary>
        private Boolean isStarted;

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// The frequency is not checked: zero or a negative value makes passes run back to back
        /// without sleeping.
        /// </summary>
        public LogAgent(String userName, int millisecondsFrequency, ILogManager logManager)
        {
            if (userName == null) throw new ArgumentNullException("userName");
            if (logManager == null) throw new ArgumentNullException("logManager");

            this.userName = userName;
            this.isStarted = false;
            this.transferFrequency = millisecondsFrequency;
            this.logManager = logManager;
        }

        public void AddLogSource(String name, ILogSource logSource)
        {
            lock (logSources)
            {
                // Drops any source already under this name so Add does not throw on a duplicate.
                // The lock is reentrant, and with the default zero wait this returns at once. The
                // replaced source is neither disposed nor deleted.
                RemoveLogSource(name);
                logSources.Add(name, logSource);
            }
        }

        public void RemoveLogSource(String name, int forceRemoveAfterSeconds = 0)
        {
            Log.DebugFormat("Remove log source '{0}'.", name);

            // Polls once per second while the source still has entries, at most
            // forceRemoveAfterSeconds times, then removes it regardless. For example, 3 with a
            // source that never drains sleeps about three seconds; zero skips the wait.
            while (forceRemoveAfterSeconds > 0)
            {
                // Wait until no log entries exist
                if (HasLogSourceEntries(name))
                {
                    Thread.Sleep(1000);
                    forceRemoveAfterSeconds--;
                }
                else
                {
                    Log.DebugFormat("No entries left in log source '{0}'.", name);
                    break;
                }
            }

            // An unknown name is ignored, and the removed source is not disposed or deleted.
            lock (logSources)
            {
                if (logSources.ContainsKey(name))
                {
                    logSources.Remove(name);
                    Log.DebugFormat("Log source '{0}' successfully removed.", name);
                }
            }
        }

        /// <summary>
        /// Method that starts the agent.
        /// </summary>
        public void Start(Guid smBiosGuid)
        {
            // A second Start while running is ignored, so the GUID from the first call stays in
            // use.
            if (!isStarted)
            {
                isTerminated = false;

                thread = new Thread(Execute);
                thread.Start(smBiosGuid);
                isStarted = true;

                Log.Debug("Log agent started.");
            }
        }

        /// <summary>
        /// Method that stops the agent.
        /// </summary>
        public void Stop(int secondsToSleepBeforeStop)
        {
            if (thread != null)
            {
                // Gives the worker up to the given number of seconds to empty the sources before
                // the flag is raised.
                Wait(secondsToSleepBeforeStop);

                isTerminated = true;
                // Join can take up to one transfer interval, because the worker's Thread.Sleep is
                // not cut short by the flag.
                thread.Join();
                thread = null;
                isTerminated = false;
            }

            // Also runs when no thread existed, leaving the agent ready for a new Start.
            isStarted = false;
            Log.Debug("Log agent stopped.");
        }

        private void Wait(int secondsToSleepBeforeStop)
        {
            // A source that throws while being checked counts as empty, so it does not extend the
            // wait.
            while (secondsToSleepBeforeStop > 0)
            {
                // Wait until all log sources are without entries
                if (!IsLogSourceWithEntriesExisting())
                {
                    break;
                }

                Thread.Sleep(1000);
                --secondsToSleepBeforeStop;
            }
        }

        private void Execute(object parameterObject)
        {
            // The GUID that Start passed to thread.Start.
            var smBiosGuid = (Guid)parameterObject;
            // Names are only collected during the pass and are unregistered after the loop.
            var logSourceNamesToRemove = new List<String>();

            while (!isTerminated)
            {
                Log.DebugFormat("Send log messages to server. {0} log sources available.", logSources.Count);

                var executeStartTime = DateTime.UtcNow;

                List<KeyValuePair<String, ILogSource>> currentLogSources;
                lock (logSources)
                {
                    // Works on a snapshot so sources can be added or removed while slow I/O runs
                    // without the lock held.
                    currentLogSources = logSources.ToList();
                }

                // List each log source
                foreach (var logSource in currentLogSources)
                {
                    try
                    {
                        Log.DebugFormat("Read from log source '{0}'.", logSource.Key);

                        // The latest log date is the greatest date which is suitable to be processed.
                        // Log entry transactions are never committed for dates in the future except 1 second.
                        var latestLogDate = logSource.Value.GetLatestLogDate();

                        if (latestLogDate.HasValue)
                        {
                            // Breaking here or below leaves the entries in the source; the
                            // removals after the loop still run before the thread exits.
                            if (isTerminated)
                            {
                                break;
                            }

                            // List log entries
                            var logEntries = logSource.Value.ListLogEntries(latestLogDate.Value);

                            // The send happens before the delete with the same date, so if the
                            // send throws, the entries stay and are retried next pass.
                            if (logEntries.Count() > 0)
                            {
                                if (isTerminated)
                                {
                                    break;
                                }

                                var d = DateTime.Now;
                                // Local time with Kind Unspecified, cut to whole milliseconds:
                                // 14:03:07.1234567 becomes 14:03:07.123.
                                var dateTime = new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, d.Second, d.Millisecond, DateTimeKind.Unspecified);

                                // Send log entries to server
                                logManager.AddLogEntriesByGuid(logEntries,
                                                               dateTime,
                                                               smBiosGuid,
                                                               userName);

                                // Delete log entries which was sent successfully to server
                                logSource.Value.DeleteOldLogEntries(latestLogDate.Value);
                            }
                        }
                        else
                        {
                            // Empty sources that are not deletable stay registered and are polled
                            // every pass.
                            if (logSource.Value.IsDeletableIfEmpty)
                            {
                                logSource.Value.Delete();
                                logSourceNamesToRemove.Add(logSource.Key);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure in one source is logged and the pass continues with the next
                        // source.
                        Log.Warn("Sending log messages to server failed.", e);
                    }
                }

                // Remove log source after entries were sent to server
                foreach (var name in logSourceNamesToRemove)
                {
                    // Uses the default zero wait, so removal is immediate.
                    RemoveLogSource(name);
                }
                logSourceNamesToRemove.Clear();

                if (isTerminated)
                {
                    break;
                }

                // Do not require more time for resending log entries as defined in the transferFrequency
                var executionTime = DateTime.UtcNow - executeStartTime;
                // Sleeps only for the rest of the interval. With 5000 ms and a 1200 ms pass it
                // sleeps 3800 ms; a pass longer than 5000 ms starts the next one at once.
                var remainingTimeInExecution = transferFrequency - (int)executionTime.TotalMilliseconds;
                if (!isTerminated && remainingTimeInExecution > 0)
                {
                    Thread.Sleep(remainingTimeInExecution);
                }
            }
        }

        /// <summary>
        /// True if log data entries exists in at least one log source.
        /// </summary>
        private Boolean IsLogSourceWithEntriesExisting()
        {
            List<KeyValuePair<String, ILogSource>> currentLogSources;
            lock (logSources)
            {
                currentLogSources = logSources.ToList();
            }

            foreach (var logSource in currentLogSources)
            {
                try
                {
                    // Returns on the first source that reports a latest date; a source that throws
                    // is logged and treated as empty.
                    if (logSource.Value.GetLatestLogDate().HasValue)
                    {
                        return true;
                    }
                }
                catch (Exception e)
                {
                    Log.Warn(String.Format("Error while checking if log source '{0}' has log entries.", logSource.Key), e);
                }
            }

            return false;
        }

        private Boolean HasLogSourceEntries(String logSourceName)
        {
            // A missing name and an error both yield false, which lets RemoveLogSource stop
            // waiting.
            if (logSources.ContainsKey(logSourceName))
            {
                try
                {
                    return logSources[logSourceName].GetLatestLogDate().HasValue;
                }
                catch (Exception e)
                {
                    Log.Warn(String.Format("Error while checking if log source '{0}' has log entries.", logSourceName), e);
                }
            }

            return false;
        }
    }
}
