/*
 * Implements ILogManager by forwarding log entries keyed by BIOS GUID to the NetCim server. Each
 * call opens a new server proxy from the injected factory and disposes it when the call returns.
 * The retry count and retry interval are passed on to the AbstractClient base.
 */
using log4net;
using Velvenor.NetCim6.Client;
using Velvenor.NetCim6.Common.LogManagement;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    public class LogManagerProxy : AbstractClient, ILogManager
    {
        /// <summary>
        /// Supplies a fresh, disposable server proxy for each call, and is never null after
        /// construction.
        /// </summary>
        private readonly INetCimServerProxyFactory netCimProxyFactory;

        public LogManagerProxy(
            INetCimServerProxyFactory netCimProxyFactory,
            int numRetry, int retryInterval)
            : base(numRetry, retryInterval)
        {
            // Rejecting null here lets AddLogEntriesByGuid call the factory without a check of its
            // own.
            if (netCimProxyFactory == null)
            {
                throw new ArgumentNullException("netCimProxyFactory");
            }

            this.netCimProxyFactory = netCimProxyFactory;
        }

        public void AddLogEntries(IEnumerable<LogEntryAttributes> logEntries, string systemName, string userName)
        {
            throw new NotImplementedException();
        }

        public void AddLogEntriesByGuid(
            IEnumerable<LogEntryAttributes> logEntries,
            DateTime currentLocalTime, Guid biosGuid, string userName)
        {
            // The using block disposes the proxy even if the forwarded call throws, so each proxy
            // is released after one batch.
            using (var proxy = netCimProxyFactory.CreateNetCimServerProxy())
            {
                proxy.LogManager.AddLogEntriesByGuid(logEntries, currentLocalTime, biosGuid, userName);
            }
        }

        public void AddLogEntry(LogEntryAttributes logEntry, string systemName, string userName)
        {
            throw new NotImplementedException();
        }

        public int DeleteLogEntries(DateTime deletingLimit)
        {
            throw new NotImplementedException();
        }

        public Common.ListResult<LogEntry> ListLogEntries(LogEntryFilter filter = null, IEnumerable<Common.OrderDefinition<LogEntryPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            throw new NotImplementedException();
        }

        public ICollection<LoggerEntry> ListLoggerEntries()
        {
            throw new NotImplementedException();
        }

        public int CleanupLogEntries()
        {
            throw new NotImplementedException();
        }
    }
}
