/*
 * Declares read access to log entries as a filtered, ordered and paged list, with skip 0 and take
 * 1000 by default, plus a collection of logger names.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.LogManagement;

namespace Velvenor.NetCim6.DataAccess
{
    public interface ILogReader
    {
		ListResult<LogEntry> ListLogEntries(LogEntryFilter filter = null, IEnumerable<OrderDefinition<LogEntryPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000);
        ICollection<string> ListLoggers();
    }
}
