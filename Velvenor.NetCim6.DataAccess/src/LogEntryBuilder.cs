using System;
using System.Collections.Generic;
using System.Linq;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.LogManagement;
using Velvenor.NetCim6.Entities;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Maps between the stored Log entity and the LogEntry model, and builds new Log rows from
    /// incoming entries.
    /// </summary>
    internal static class LogEntryBuilder
    {
        public static LogEntry CreateLogEntry(Log entity)
        {
            return new LogEntry
                       {
                           ID = entity.ID,
                           LogTime = entity.LogTime,
                           CreationTime = entity.CreationTime,
                           SystemName = entity.SystemName,
                           LogLevel = (Common.LogManagement.LogLevel)entity.LogLevel,
                           Application = entity.Application,
                           Logger = entity.Logger,
                           Message = entity.Message,
                           Exception = entity.Exception,
                           UserName = entity.UserName
                       };
        }

        /// <summary>
        /// The result is lazy: entries are built only when it is enumerated. All of them still
        /// share one creation time, taken once at the call.
        /// </summary>
        public static IEnumerable<Log> CreateLogEntities(IEnumerable<LogEntryAttributes> logEntries, string systemName, string userName)
        {
            // Taken once so that every entry of one batch gets the same creation time, even if the
            // batch is enumerated more than once.
            var creationTime = DateTime.UtcNow;

            return logEntries.Select(l => CreateLogEntity(l, systemName, userName, creationTime));
        }

        public static Log CreateLogEntity(LogEntryAttributes logEntry, string systemName, string userName, DateTime creationTime)
        {
            return new Log
                       {
                           LogTime = logEntry.LogTime,
                           CreationTime = creationTime,
                           SystemName = systemName,
                           LogLevel = (int)GetLogLevel(logEntry.LogLevelName),
                           Application = logEntry.Application,
                           Logger = logEntry.Logger,
                           Message = logEntry.Message,
                           Exception = logEntry.Exception,
                           UserName = userName
                       };
        }

        /// <summary>
        /// Matching ignores case, so "warn" and "Warn" both give Warning. Any unknown name falls
        /// back to Debug. A null name throws.
        /// </summary>
        private static Common.LogManagement.LogLevel GetLogLevel(string logLevelName)
        {
            var logLevel = Common.LogManagement.LogLevel.Debug;
            switch (logLevelName.ToUpper())
            {
                 case "FATAL":
                      logLevel = Common.LogManagement.LogLevel.Fatal;
                      break;
                 case "ERROR":
                      logLevel = Common.LogManagement.LogLevel.Error;
                      break;
                 // The incoming name is "WARN", not "WARNING", so "WARNING" would fall back to
                 // Debug.
                 case "WARN":
                      logLevel = Common.LogManagement.LogLevel.Warning;
                      break;
                 case "INFO":
                      logLevel = Common.LogManagement.LogLevel.Info;
                      break;
                 case "DEBUG":
                      logLevel = Common.LogManagement.LogLevel.Debug;
                      break;
            }

            return logLevel;
        }
    }
}
