using Velvenor.NetCim6.Common.LogManagement;
using System;
using System.Collections.Generic;

namespace Velvenor.NetCim6.Agent.Core
{
    /// <summary>
    /// Remote Log Manager used to log events on the remote server
    /// </summary>
    public interface IRemoteLogManager
    {
        /// <summary>
        /// Adds log entries for the machine identified by its BIOS GUID
        /// </summary>
        void AddLogEntriesByGuid(IEnumerable<LogEntryAttributes> logEntries, DateTime currentLocalTime, Guid biosGuid, string userName);
    }
}
