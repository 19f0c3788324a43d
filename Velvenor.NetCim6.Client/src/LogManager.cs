/*
 * Forwards log reading, writing, deletion and cleanup calls to the ILogManager given at
 * construction, each wrapped in the inherited ExecuteFunction or ExecuteAction helper. The remote
 * log appender in this client reaches AddLogEntries through a proxy's LogManager property, which
 * builds one of these wrappers.
 */
using System;
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.LogManagement;

namespace Velvenor.NetCim6.Client
{
  internal class LogManager : AbstractManager, ILogManager
  {
    private readonly ILogManager manager;

    public LogManager(ILogManager manager)
    {
      if (manager == null)
        throw new ArgumentNullException("manager");

      this.manager = manager;
    }

    public ICollection<LoggerEntry> ListLoggerEntries()
    {
      return ExecuteFunction(() => manager.ListLoggerEntries());
    }

    public ListResult<LogEntry> ListLogEntries(LogEntryFilter filter = null, 
	IEnumerable<OrderDefinition<LogEntryPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
    {
      return ExecuteFunction(() => manager.ListLogEntries(filter, orderDefinitions, skip, take));
    }

    public int DeleteLogEntries(DateTime deletingLimit)
    {
      return ExecuteFunction(() => manager.DeleteLogEntries(deletingLimit));
    }

    public void AddLogEntry(LogEntryAttributes logEntry, string systemName, string userName)
    {
      ExecuteAction(() => manager.AddLogEntry(logEntry, systemName, userName));
    }

    /// <summary>
    /// The entries sequence is handed over without being enumerated here. A lazy sequence, such as
    /// the appender's Select projection, is therefore enumerated, if at all, only past this
    /// wrapper.
    /// </summary>
    public void AddLogEntries(IEnumerable<LogEntryAttributes> logEntries, string systemName, string userName)
    {
      ExecuteAction(() => manager.AddLogEntries(logEntries, systemName, userName));
    }

    public void AddLogEntriesByGuid(IEnumerable<LogEntryAttributes> logEntries, DateTime currentLocalTime, Guid biosGuid, string userName)
    {
      ExecuteAction(() => manager.AddLogEntriesByGuid(logEntries, currentLocalTime, biosGuid, userName));
    }

    public int CleanupLogEntries()
    {
      return ExecuteFunction(() => manager.CleanupLogEntries());
    }
  }
}
