using System;
using System.Collections.Generic;
using Velvenor.NetCim6.Common.LogManagement;

namespace Velvenor.NetCim6.Agent.Core
{
    /// <summary>
    /// Defines a log source. The log source can be a laptop or a desktop
    /// that may save the logs. This interface defines minimum functionality
    /// required for a log source.
    /// </summary>
    public interface ILogSource
    {
        /// <summary>
        /// Gets a collection of log entries that happened before the specified date.
        /// </summary>
        /// <param name="latestPossibleDate">Specifies the latest possible date of
        /// log entries.</param>
        /// <returns>Log entries.</returns>
        IEnumerable<LogEntryAttributes> ListLogEntries(DateTime latestPossibleDate);

        /// <summary>
        /// Gets the latest date of the log entries.
        /// </summary>
        /// <value>The latest log date.</value>
        DateTime? LatestLogDate { get; }

        /// <summary>
        /// Gets the total number of log entries.
        /// </summary>
        /// <value>The log entries' count.</value>
        int Count { get; }

        /// <summary>
        /// Deletes log entries happened before the specified date.
        /// </summary>
        /// <param name="latestDateToDelete">The latest date of
        /// the log entries that should be deleted.</param>
        void DeleteOldLogEntries(DateTime latestDateToDelete);
    }
}
