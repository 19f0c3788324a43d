using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.Common.LogManagement;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core.LogManagement
{
    /// <summary>
    /// Serves the log entries written by all parts of the system. Once started it cleans them up
    /// once a day, at the first check after LogEntryCleanupTime (local time); the check runs every
    /// minute and at start.
    /// </summary>
    internal class LogManager : IInternalLogManager
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ILogDataAccess dataAccess;
        private readonly IHostDataAccess hostDataAccess;
        private readonly ILogEntryCleanupHandler cleanupHandler;
        private readonly IGlobalConfig globalConfig;
        private readonly object lockObject = new object();
        private Timer timer;
        private DateTime lastCleanup;

        public LogManager(ILogDataAccess dataAccess, IHostDataAccess hostDataAccess, ILogEntryCleanupHandler cleanupHandler, IGlobalConfig globalConfig)
        {
            this.dataAccess = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));
            this.hostDataAccess = hostDataAccess ?? throw new ArgumentNullException(nameof(hostDataAccess));
            this.cleanupHandler = cleanupHandler ?? throw new ArgumentNullException(nameof(cleanupHandler));
            this.globalConfig = globalConfig ?? throw new ArgumentNullException(nameof(globalConfig));
        }

        /// <summary>
        /// The loggers are those that wrote the stored entries.
        /// </summary>
        public ICollection<LoggerEntry> ListLoggerEntries()
        {
            // Every stored logger is reported as enabled.
            return ManagerCall.Execute(Log, "listing loggers", () => dataAccess.ListLoggers().Select(x => new LoggerEntry { Logger = x, Enabled = true }).ToList());
        }

        public ListResult<LogEntry> ListLogEntries(LogEntryFilter filter = null, IEnumerable<OrderDefinition<LogEntryPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            return ManagerCall.Execute(Log, "listing log entries", () => dataAccess.ListLogEntries(filter, orderDefinitions, skip, take));
        }

        public void AddLogEntry(LogEntryAttributes logEntry, string systemName, string userName)
        {
            AddLogEntries(new[] { logEntry }, systemName, userName);
        }

        public void AddLogEntries(IEnumerable<LogEntryAttributes> logEntries, string systemName, string userName)
        {
            ManagerCall.Execute(Log, "adding log entries", () => dataAccess.AddLogEntries(logEntries, systemName, userName));
        }

        /// <summary>
        /// The system name is the name of the host with the BIOS GUID, or the GUID itself. The
        /// sender's clock offset from UTC, rounded to the quarter hour, is taken off each log time.
        /// </summary>
        public void AddLogEntriesByGuid(IEnumerable<LogEntryAttributes> logEntries, DateTime currentLocalTime, Guid biosGuid, string userName)
        {
            ManagerCall.Execute(Log, "adding log entries", () =>
            {
                // Only the first host found for the GUID names the entries. With none, the GUID
                // string is the system name.
                var host = hostDataAccess.ListHosts(new HostFilter { BiosGuid = biosGuid.ToString() }).Items.FirstOrDefault();
                // This is the sender's local time minus the server's UTC, so it also includes the
                // transfer delay, which the rounding absorbs.
                var offset = currentLocalTime - DateTime.UtcNow;
                // Only Hours and Minutes count; days and seconds are dropped. +1:58 gives 1 hour
                // plus round(3.87)*15 = 60 minutes, so 2:00. -5:37 gives -5 hours plus
                // round(-2.47)*15 = -30 minutes, so -5:30. Math.Round rounds halves to even, so
                // 7.5 minutes becomes 0.
                var roundedOffset = new TimeSpan(0, offset.Hours, (int)(Math.Round(offset.Minutes / 15.0) * 15), 0);
                // The list is built once so the same items are adjusted and then stored.
                var entries = logEntries.ToList();
                entries.ForEach(x => x.LogTime = x.LogTime.Subtract(roundedOffset));
                dataAccess.AddLogEntries(entries, host != null ? host.Name : biosGuid.ToString(), userName);
            });
        }

        public int DeleteLogEntries(DateTime deletingLimit)
        {
            return ManagerCall.Execute(Log, "deleting log entries", () => dataAccess.DeleteLogEntries(deletingLimit));
        }

        public int CleanupLogEntries()
        {
            return ManagerCall.Execute(Log, "cleaning up log entries", () => cleanupHandler.CleanupLogEntries());
        }

        public void Start()
        {
            lock (lockObject)
            {
                // A second Start while running does nothing.
                if (timer == null)
                {
                    // This resets on each start, so a restart after today's cleanup time cleans
                    // again at the first tick.
                    lastCleanup = DateTime.MinValue;
                    timer = new Timer(x => CleanupIfDue(), null, TimeSpan.Zero, TimeSpan.FromMinutes(1));
                }
            }
        }

        public void Stop()
        {
            lock (lockObject)
            {
                if (timer != null)
                {
                    // Dispose does not wait, so a cleanup already running can finish after Stop
                    // returns.
                    timer.Dispose();
                    timer = null;
                }
            }
        }

        private void CleanupIfDue()
        {
            // LogEntryCleanupTime is an offset from local midnight. With 02:30, a run at 02:31
            // sets lastCleanup past today's due time, and the next run is tomorrow after 02:30.
            var due = DateTime.Today + globalConfig.LogEntryCleanupTime;
            if (DateTime.Now < due || lastCleanup >= due)
                return;

            // This is set before running, so a failed cleanup waits for the next day instead of
            // retrying every minute.
            lastCleanup = DateTime.Now;
            try
            {
                CleanupLogEntries();
            }
            catch (Exception e)
            {
                // The exception is swallowed because an exception escaping a timer callback ends
                // the process.
                Log.Error("Scheduled cleanup of log entries failed.", e);
            }
        }
    }
}
