/*
 * Exposes typed global settings read through an IConfigReader. Each property looks up its named
 * entry on every access and falls back to a hard-coded default. The strict GetValue converts the
 * entry's Value with Convert.ChangeType, logs unexpected errors and wraps them in NetCimException.
 * The defaulting overload swallows every exception, so the properties never throw.
 */
using System;
using System.Reflection;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.DataAccess;
using log4net;

namespace Velvenor.NetCim6.Core
{
    internal class GlobalConfig : IGlobalConfig
    {
        private readonly IConfigReader configReader;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public GlobalConfig(IConfigReader configReader)
        {
            this.configReader = configReader;
        }

        public int JobSummaryStateSpanInDays
        {
            get { return GetValue("JobSummaryStateSpanInDays", 7); }
        }

        public int MaxAgeLogEntryDebug
        {
            get { return GetValue("MaxAgeLogEntryDebug", 5); }
        }

        public int MaxAgeLogEntryInfoWarnErrorFatal
        {
            get { return GetValue("MaxAgeLogEntryInfoWarnErrorFatal", 30); }
        }

        public TimeSpan LogEntryCleanupTime
        {
            get
            {
                // An empty default sends a missing entry straight to the two-hour fallback below.
                string time = GetValue("LogEntryCleanupTime", "");

                TimeSpan result;
                // Only the h:mm shape is accepted, so "3:30" gives 3 h 30 min, while "3:30:00" or
                // text fails and yields 02:00.
                if (!string.IsNullOrEmpty(time) &&
                    TimeSpan.TryParseExact(time, @"h\:mm", null, out result))
                {
                    return result;
                }

                return new TimeSpan(2, 0, 0);
            }
        }

        public int MaxAgePackageNotReferenced
        {
            get { return GetValue("MaxAgePackageNotReferenced", 1); }
        }

        public int PackageCleanupInterval
        {
            get { return GetValue("PackageCleanupInterval", 600); }
        }

        public int MulticastCommandPort
        {
            get { return GetValue("MulticastCommandPort", 1); }
        }

        public TimeSpan MulticastConnectionTimeout
        {
            get
            {
                var connectionTimeout = GetValue("MulticastConnectionTimeout", 10);
                // The entry is read as whole seconds; the default 10 becomes 00:00:10.
                return new TimeSpan(0, 0, connectionTimeout);
            }
        }

        public int MulticastRetransmissionLimit
        {
            get { return GetValue("MulticastRetransmissionLimit", 10); }
        }

        public long MulticastMinimumFileSize
        {
            // The int literal makes T an int, widened to long afterwards. A stored value beyond
            // the Int32 range fails conversion and returns the 1048576 default.
            get { return GetValue("MulticastMinimumFileSize", 1048576); }
        }

        /// <summary>
        /// Gets the config value searching by it's name. You need to provide the type in order for the value to be converted to the correct Type.
        /// </summary>
        /// <param name="name">Config Key name</param>
        /// <returns>Value corresponding with the key.</returns>
        private T GetValue<T>(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Name is null or empty.");
            }

            try
            {
                return (T) Convert.ChangeType(
                    configReader.GetConfigEntry(name).Value,
                    typeof (T));
            }
            catch (NetCimException)
            {
                // Rethrown as is, so errors already raised as NetCimException are neither logged
                // again nor wrapped twice.
                throw;
            }
            catch (Exception ex)
            {
                string message =
                    $"An unexpected exception occurred while reading the global configuration '{name}'.";
                Log.Error(message, ex);
                throw new NetCimException(message, ex);
            }
        }

        private T GetValue<T>(string name, T defaultValue)
        {
            try
            {
                return GetValue<T>(name);
            }
            catch (Exception)
            {
                // Every failure ends here, including a missing entry, a failed conversion or an
                // empty name. Callers cannot tell these apart from a configured value equal to the
                // default.
                return defaultValue;
            }
        }
    }
}
