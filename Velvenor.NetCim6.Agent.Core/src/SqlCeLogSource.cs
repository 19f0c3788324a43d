/*
 * Reads and trims a local SQL CE table of log entries for the buffered log agent. Each member
 * opens its own connection to the database file and, on error, logs the error and returns 0, null
 * or an empty list instead. The agent takes LatestLogDate as a cutoff, lists entries up to it, and
 * after a successful send deletes entries up to the same cutoff.
 */
using log4net;
using Velvenor.NetCim6.Common.LogManagement;
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Velvenor.NetCim6.Agent.Core
{
    public class SqlCeLogSource : ILogSource
    {
        private const string LogTable = "LogEntry";
        /// <summary>
        /// Caps how many rows LatestLogDate takes its maximum date from, which bounds the cutoff a
        /// single send uses.
        /// </summary>
        private const int LogLimit = 5000;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly string databaseFilePath;

        public SqlCeLogSource(string databaseFilePath)
        {
            if (string.IsNullOrEmpty(databaseFilePath))
            {
                throw new ArgumentNullException("databaseFilePath");
            }

            // The file must already exist, because this class does not create the database.
            if (!File.Exists(databaseFilePath))
            {
                throw new FileNotFoundException(string.Format("File not found {0}", databaseFilePath));
            }

            this.databaseFilePath = databaseFilePath;
        }

        /// <summary>
        /// Returns 0 for an empty table, and a failed query also reads as 0.
        /// </summary>
        public int Count
        {
            get
            {
                int count = 0;

                try
                {
                    using (var connection = new SqlCeConnection("Data Source=" + databaseFilePath))
                    using (var command = new SqlCeCommand(String.Format("SELECT Count(Id) FROM {0}", LogTable), connection))
                    {
                        connection.Open();
                        var objValue = command.ExecuteScalar();
                        if (objValue != null && objValue != DBNull.Value)
                        {
                            count = (int)objValue;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Get count failed", ex);
                }

                return count;
            }
        }

        /// <summary>
        /// Takes MAX(Date) over the rows picked by TOP(5000), which has no ORDER BY. Returns null
        /// when the table is empty or the query fails, and the agent then skips the cycle. Rows
        /// outside those 5000 whose date is at or before the result are still included by
        /// ListLogEntries.
        /// </summary>
        public DateTime? LatestLogDate
        {
            get
            {
                DateTime? result = null;

                try
                {
                    using (var connection = new SqlCeConnection("Data Source=" + databaseFilePath))
                    using (var command = new SqlCeCommand(String.Format("SELECT MAX(Date) FROM {1} WHERE ID IN (SELECT TOP({0}) ID FROM {1})", LogLimit, LogTable), connection))
                    {
                        connection.Open();
                        var objValue = command.ExecuteScalar();
                        if (objValue != null && objValue != DBNull.Value)
                        {
                            result = (DateTime)objValue;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Get latest log date failed", ex);
                }

                return result;
            }
        }

        /// <summary>
        /// Includes every row dated at or before the cutoff. Columns are read by position: ordinal
        /// 3 is skipped, and ordinals 1, 2 and 4 to 7 fill the attributes, so the table's column
        /// order must match.
        /// </summary>
        public IEnumerable<LogEntryAttributes> ListLogEntries(DateTime latestPossibleDate)
        {
            List<LogEntryAttributes> logEntries = new List<LogEntryAttributes>();
            try
            {
                using (var connection = new SqlCeConnection("Data Source=" + databaseFilePath))
                using (var command = new SqlCeCommand("SELECT * FROM LogEntry WHERE Date <= @maxDate", connection))
                {
                    connection.Open();
                    command.Parameters.AddWithValue("@maxDate", latestPossibleDate);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            logEntries.Add(new LogEntryAttributes()
                                {
                                    LogTime = reader.GetDateTime(1),
                                    Application = reader.GetString(2),
                                    LogLevelName = reader.GetString(4),
                                    Logger = reader.GetString(5),
                                    Message = reader.GetString(6),
                                    Exception = reader.GetString(7)
                                });
                        }

                        // Sort in ascending order by date
                        logEntries = logEntries.OrderBy(l => l.LogTime).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("List log entries failed", ex);
                // Any failure, including one partway through reading, yields an empty list, so the
                // agent sends nothing and deletes nothing.
                logEntries.Clear();
            }

            return logEntries;
        }

        /// <summary>
        /// Deletes rows dated at or before the cutoff, matching ListLogEntries. A failure is only
        /// logged, so the rows are listed and sent again in the next cycle.
        /// </summary>
        public void DeleteOldLogEntries(DateTime latestDateToDelete)
        {
            try
            {
                using (var connection = new SqlCeConnection("Data Source=" + databaseFilePath))
                using (var command = new SqlCeCommand("DELETE FROM LogEntry WHERE Date <= @maxDate", connection))
                {
                    connection.Open();
                    command.Parameters.AddWithValue("@maxDate", latestDateToDelete);
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Delete old log entries failed", ex);
            }
        }
    }
}
