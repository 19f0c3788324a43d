using Velvenor.NetCim6.Common.LogManagement;
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;


namespace Velvenor.NetCim6.OsdHandler.BufferedLogging
{
    /// <summary>
    /// Each call opens its own connection to the database file, so no connection is held between
    /// calls.
    /// </summary>
    public class SqlCeLogSource : ILogSource
    {
        private const String LogTable = "LogEntry";

        private const int LogLimit = 5000;

        private readonly String databaseFilePath;

        private readonly bool isDeletable;


        public SqlCeLogSource(String databaseFilePath, bool isDeletable)
        {
            this.databaseFilePath = databaseFilePath;
            this.isDeletable = isDeletable;
        }

        public string Path
        {
            get { return databaseFilePath; }
        }

        public bool IsDeletableIfEmpty
        {
            get { return isDeletable; }
        }

        public void Delete()
        {
            // File.Delete does not throw if the file is already gone.
            File.Delete(Path);
        }

        public DateTime? GetLatestLogDate()
        {
            DateTime? result = null;

            using (SqlCeConnection connection = new SqlCeConnection("Data Source=" + databaseFilePath))
            {
                // Use only 5000 (LogLimit) log entries to prevent very long execution times.
                // The next 5000 log entries will be processed after the already processed log entries 
                // were removed from the database.

                using (SqlCeCommand command = new SqlCeCommand(
                    String.Format("SELECT MAX(Date) FROM {1} WHERE ID IN (SELECT TOP({0}) ID FROM {1})", LogLimit, LogTable),
                    connection))
                {
                    connection.Open();
                    object query = command.ExecuteScalar();
                    if (query != null && query != DBNull.Value)
                    {
                        result = (DateTime)query;
                    }
                }
            }

            return result;
        }

        public IEnumerable<LogEntryAttributes> ListLogEntries(DateTime latestPossibleDate)
        {
            using (SqlCeConnection connection = new SqlCeConnection("Data Source=" + databaseFilePath))
            {
                using (SqlCeCommand command = new SqlCeCommand("SELECT * FROM LogEntry WHERE Date <= @maxDate", connection))
                {
                    connection.Open();

                    // Only read log entries with a timestamp smaller or equal to maxDate.
                    // MaxDate can be equal to now when the last log entry was created now.
                    // MaxDate is next second if the newest log entry is in the future.
                    // The case that only one log entry was created in the future is possible.

                    command.Parameters.AddWithValue("@maxDate", latestPossibleDate);

                    // Columns are read by position, so the LogEntry table must keep this column
                    // order. Columns 0 and 3 are not read.
                    using (SqlCeDataReader reader = command.ExecuteReader())
                    {
                        var result = new List<LogEntryAttributes>();
                        while (reader.Read())
                        {
                            var entry = new LogEntryAttributes
                            {
                                LogTime = reader.GetDateTime(1),
                                Application = reader.GetString(2),
                                LogLevelName = reader.GetString(4),
                                Logger = reader.GetString(5),
                                Message = reader.GetString(6),
                                Exception = reader.GetString(7)
                            };
                            result.Add(entry);
                        }

                        return result.OrderBy(l => l.LogTime);
                    }
                }
            }
        }

        public void DeleteOldLogEntries(DateTime latestDateToDelete)
        {
            using (SqlCeConnection connection = new SqlCeConnection("Data Source=" + databaseFilePath))
            {
                using (SqlCeCommand command = new SqlCeCommand("DELETE FROM LogEntry WHERE Date <= @maxDate", connection))
                {
                    connection.Open();
                    command.Parameters.AddWithValue("@maxDate", latestDateToDelete);
                    command.ExecuteNonQuery();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Nothing to release, because each method closes its own connection.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
        }
    }
}
