/*
 * Declares write access to the log: a batch of entries is added under one system name and user
 * name, and entries are removed either by a date limit or by age.
 */
using System;
using System.Collections.Generic;
using Velvenor.NetCim6.Common.LogManagement;

namespace Velvenor.NetCim6.DataAccess
{
    public interface ILogWriter
    {
        int DeleteLogEntries(DateTime deletingLimit);
        void AddLogEntries(IEnumerable<LogEntryAttributes> logEntries, string systemName, string userName);
        /// <summary>
        /// Debug entries take their own age limit, separate from the one shared by info, warn,
        /// error and fatal entries.
        /// </summary>
        int CleanupLogEntries(int maxAgeLogEntryDebug, int maxAgeLogEntryInfoWarnErrorFatal);
    }
}
