using Velvenor.NetCim6.Common.LogManagement;
using System;
using System.Collections.Generic;


namespace Velvenor.NetCim6.OsdHandler.BufferedLogging
{
    /// <summary>
    /// Source for log entries which should be transferred to server via OSD API.
    /// </summary>
    public interface ILogSource : IDisposable
    {
        /// <summary>
        /// File path or any other identifier used by the implementation mechanism.
        /// </summary>
        String Path { get; }

        /// <summary>
        /// Returns true if a way exists to delete a log source when the log entries were sent to server.
        /// (false if no local log source was used e.g.: create Log4NetLogSource)
        /// </summary>
        Boolean IsDeletableIfEmpty { get; }

        /// <summary>
        /// Method will be call if a log source (e.g.: database file) shall be deleted.
        /// </summary>
        void Delete();

        /// <summary>
        /// Return null if no log entries are available in the log source.
        /// Only log entries which are not in the future or are older than one second
        /// in the future will be returned.
        /// </summary>
        DateTime? GetLatestLogDate();

        /// <summary>
        /// Returns entries dated at or before latestPossibleDate, oldest first. The agent passes
        /// the value returned by GetLatestLogDate.
        /// </summary>
        IEnumerable<LogEntryAttributes> ListLogEntries(DateTime latestPossibleDate);

        /// <summary>
        /// The agent calls this only after those entries were sent. It removes every entry dated at
        /// or before the given date, so it needs the same bound that was used for the listing.
        /// </summary>
        void DeleteOldLogEntries(DateTime latestDateToDelete);
    }
}
