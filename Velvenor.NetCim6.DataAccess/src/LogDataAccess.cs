/*
 * Stores, lists and purges log rows in the Log table, with each public method opening and
 * disposing its own entity context from EntitiesFactory. Listing follows the same steps as the
 * configuration listing: dynamic LINQ condition and ordering strings from LogListingHelper, a
 * total and a filtered count, then a paged query mapped to LogEntry objects. Inserts go through
 * the EntityFramework.BulkInsert extension. Deletion by date goes through EF change tracking, and
 * cleanup by age calls a method on the context under a long command timeout. Each failure is
 * logged and rethrown wrapped in NetCimDataAccessException.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Dynamic.Core;
using EntityFramework.BulkInsert.Extensions;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.LogManagement;
using Velvenor.NetCim6.Entities;

namespace Velvenor.NetCim6.DataAccess
{
    internal class LogDataAccess : ILogDataAccess
    {
        /// <summary>
        /// Returns a page with NumItemsTotal for the whole table and NumItemsFiltered for the
        /// filtered rows. Both are equal when the filter yields no condition string.
        /// </summary>
        public ListResult<LogEntry> ListLogEntries(LogEntryFilter filter = null, IEnumerable<OrderDefinition<LogEntryPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            Log.Debug("List log entries.");
            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    IQueryable<Entities.Log> logs = null;

                    var conditionString = LogListingHelper.Instance.CreateConditionString(filter);
                    var orderingString = LogListingHelper.Instance.CreateOrderingString(orderDefinitions);

                    var numItemsFiltered = 0;
                    var numItemsTotal = 0;

                    // The unfiltered table is counted separately only when there is a condition;
                    // otherwise one count serves both totals.
                    if (!String.IsNullOrEmpty(conditionString))
                    {
                        logs = context.Log.Where(conditionString).OrderBy(orderingString);
                        numItemsTotal = context.Log.Count();
                        numItemsFiltered = logs.Count();
                    }
                    else
                    {
                        logs = context.Log.OrderBy(orderingString);
                        numItemsTotal = logs.Count();
                        numItemsFiltered = numItemsTotal;
                    }

                    // ToList fetches the page before mapping, so CreateLogEntry runs in memory on
                    // at most take rows.
                    var entries = logs.Skip(skip).Take(take).ToList().Select(x => LogEntryBuilder.CreateLogEntry(x)).ToList();

                    Log.DebugFormat("{0} log entries listed.", entries.Count);

                    return new ListResult<LogEntry>
                    {
                        Items = entries,
                        NumItemsFiltered = numItemsFiltered,
                        NumItemsTotal = numItemsTotal,
                    };
                }
            }
            catch (Exception e)
            {
                Log.Error("Error while reading log entries.", e);
                throw new NetCimDataAccessException("Error while reading log entries.", e);
            }
        }

        public ICollection<string> ListLoggers()
        {
            Log.Debug("List loggers.");
            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    // Distinct runs inside the query, so each logger name appears once however
                    // many rows carry it.
                    var loggers = context.Log.Select(x => x.Logger).Distinct().ToList();

                    Log.DebugFormat("{0} loggers listed.", loggers.Count);

                    return loggers;
                }
            }
            catch (Exception e)
            {
                Log.Error("Error while reading loggers.", e);
                throw new NetCimDataAccessException("Error while reading loggers.", e);
            }
        }

        public void AddLogEntries(IEnumerable<LogEntryAttributes> logEntries, string systemName, string userName)
        {
            Log.Debug("Add new log entries.");
            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    // BulkInsert writes the built entities itself, which is why no SaveChanges
                    // call follows.
                    context.BulkInsert(LogEntryBuilder.CreateLogEntities(logEntries, systemName, userName));
                }
            }
            catch (Exception e)
            {
                Log.Error("Error while adding log entries.", e);
                throw new NetCimDataAccessException("Error while adding log entries.", e);
            }
        }

        public int DeleteLogEntries(DateTime deletingLimit)
        {
            Log.Debug("Delete log entries.");
            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    // The limit is inclusive, so a row logged exactly at deletingLimit is removed
                    // too.
                    var logs = context.Log.Where(x => x.LogTime <= deletingLimit);
                    // RemoveRange enumerates the query and loads each matching row into the
                    // context, and SaveChanges then deletes them. Its count of affected rows
                    // becomes the method's result.
                    context.Log.RemoveRange(logs);
                    return context.SaveChanges();
                }
            }
            catch (Exception e)
            {
                Log.Error("Error while deleting log entries.", e);
                throw new NetCimDataAccessException("Error while deleting log entries.", e);
            }
        }

        public int CleanupLogEntries(int maxAgeLogEntryDebug, int maxAgeLogEntryInfoWarnErrorFatal)
        {
            Log.Debug("Cleanup log entries.");
            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    // Extend timeout since for large tables it might take more than 30 seconds
                    ((IObjectContextAdapter)context).ObjectContext.CommandTimeout = 1800; // 30 * 60 = 30 min
                    // The call runs through this context, so the longer timeout set just above
                    // applies to it. Its integer result is returned as the count.
                    var result = context.CleanupLogEntries(maxAgeLogEntryDebug, maxAgeLogEntryInfoWarnErrorFatal);

                    Log.DebugFormat("Cleanup log entries successfully done. Count:'{0}'", result);

                    return result;
                }
            }
            catch (Exception e)
            {
                Log.Error("Error while cleaning up log entries.", e);
                throw new NetCimDataAccessException("Error while cleaning up log entries.", e);
            }
        }

        /// <summary>
        /// The logger is named after the declaring type found by reflection.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
