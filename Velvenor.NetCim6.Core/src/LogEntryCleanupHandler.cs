using System;
using System.Reflection;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core
{
    /// <summary>
    /// Removes log entries by two ages from the global config: one for debug entries and one for
    /// all other levels.
    /// </summary>
    internal class LogEntryCleanupHandler : ILogEntryCleanupHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ILogDataAccess dataAccess;
        private readonly IGlobalConfig globalConfig;

        public LogEntryCleanupHandler(ILogDataAccess dataAccess, IGlobalConfig globalConfig)
        {
            if (dataAccess == null)
                throw new ArgumentNullException("dataAccess");

            if (globalConfig == null)
                throw new ArgumentNullException("globalConfig");

            this.dataAccess = dataAccess;
            this.globalConfig = globalConfig;
        }

        /// <summary>
        /// Removes the entries older than the configured ages and returns their number.
        /// </summary>
        public int CleanupLogEntries()
        {
            try
            {
                // The ages are read from the config on every call, not kept between calls.
                var maxAgeDebug = this.globalConfig.MaxAgeLogEntryDebug;
                var maxAgeOther = this.globalConfig.MaxAgeLogEntryInfoWarnErrorFatal;
                Log.DebugFormat("Cleanup log entries. MaxAgeLogEntryDebug:'{0}', MaxAgeLogEntryInfoWarnErrorFatal:'{1}'", maxAgeDebug, maxAgeOther);

                var count = this.dataAccess.CleanupLogEntries(maxAgeDebug, maxAgeOther);

                Log.InfoFormat("Cleanup log entries successfully done. Count: {0}", count);
                return count;
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception exception)
            {
                Log.Error("An unexpected exception occurred while cleaning up log entries.", exception);
                throw new NetCimException("An unexpected exception occurred while cleaning up log entries.", exception);
            }
        }
    }
}
