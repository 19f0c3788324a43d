using log4net;
using Velvenor.NetCim6.Common.LogManagement;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Velvenor.NetCim6.Agent.Core
{
    /// <summary>
    /// Represents a connection to a remote log manager to write log entries to a remote source.
    /// </summary>
    public class RemoteLogManager : IRemoteLogManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IProxyFactory agentRuntimeProxyFactory;

        /// <summary>
        /// Initialize a new instance of the <see cref="RemoteLogManager"/> class.
        /// </summary>
        /// <param name="agentRuntimeProxyFactory">Provides the proxy that is used to connect to the server.</param>
        public RemoteLogManager(IProxyFactory agentRuntimeProxyFactory)
        {
            if (agentRuntimeProxyFactory == null)
            {
                throw new ArgumentNullException("agentRuntimeProxyFactory");
            }

            this.agentRuntimeProxyFactory = agentRuntimeProxyFactory;
        }

        /// <summary>
        /// A new proxy is created per call. Errors are logged and thrown on, so the caller keeps
        /// the entries of a failed send. currentLocalTime is the agent's clock, sent alongside
        /// the entries.
        /// </summary>
        public void AddLogEntriesByGuid(IEnumerable<LogEntryAttributes> logEntries, DateTime currentLocalTime, Guid biosGuid, string userName)
        {
            try
            {
                agentRuntimeProxyFactory.CreateAgentRuntimeManagerProxy().AddLogEntriesByGuid(logEntries, currentLocalTime, biosGuid, userName);
            }
            catch (Exception ex)
            {
                Log.Error("Error while sending log entries", ex);
                throw;
            }
        }
    }
}
