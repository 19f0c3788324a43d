namespace Velvenor.NetCim6.Agent.Core
{
    using System;
    using System.Linq;
    using System.Reflection;

    using log4net;

    using Velvenor.NetCim6.Agent.Common;
    using Velvenor.NetCim6.Common;

    using Microsoft.Win32;

    /// <summary>
    /// Reads agent settings from HKLM. A missing key yields fixed defaults, and a missing value
    /// yields the default of its type.
    /// </summary>
    public class NetCimConfigReader : INetCimConfigReader
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string RegistryPath = @"SOFTWARE\Velvenor\netCIM\Config";

        private static NetCimConfigReader instance;

        private NetCimConfigReader()
        {
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static NetCimConfigReader Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new NetCimConfigReader();
                }

                return instance;
            }
        }

        /// <summary>
        /// Supports only int, string, bool and long. Any other type, or a value absent from the
        /// key, returns default(T): 0, null or false.
        /// </summary>
        private T ReadValue<T>(RegistryKey registryKey, string name)
        {
            var type = typeof(T);
            if (type != typeof(int) && type != typeof(string) && type != typeof(bool) && type != typeof(long))
            {
                Log.ErrorFormat("Invalid value type '{0}'", type.Name);
                return default(T);
            }

            if (string.IsNullOrEmpty(registryKey.GetValueNames().ToList().SingleOrDefault(x => x.Equals(name, StringComparison.InvariantCultureIgnoreCase))))
            {
                Log.WarnFormat("Value '{0}' not found", name);
                return default(T);
            }

            // Conversion errors, for example the string "yes" read as bool, propagate and are
            // rethrown by Read.
            return (T)Convert.ChangeType(registryKey.GetValue(name), typeof(T));
        }

        /// <summary>
        /// Reads the netCIM confing values from SOFTWARE\\Velvenor\\netCIM\\Config on HKLM
        /// </summary>
        /// <returns>Velvenor.NetCim6.Agent.Common.NetCimConfig</returns>
        public NetCimConfig Read()
        {
            try
            {
                var netCimConfig = new NetCimConfig();
                using (var volumeId = Registry.LocalMachine.OpenSubKey(RegistryPath))
                {
                    if (volumeId != null)
                    {
                        Log.DebugFormat("Registry path '{0}' exists", RegistryPath);
                        var sequenceId = ReadValue<int>(volumeId, "SequenceID");
                        var sequenceName = ReadValue<string>(volumeId, "SequenceName");
                        var sequenceCompleted = ReadValue<bool>(volumeId, "SequenceCompleted");

                        var virtualOSName = ReadValue<string>(volumeId, "VirtualOSName");
                        var virtualOSVersion = ReadValue<int>(volumeId, "VirtualOSVersion");
                        var virtualOSVersionLastModified = ReadValue<long>(volumeId, "VirtualOSVersionLastModified");
                        var virtualOSBoot = ReadValue<bool>(volumeId, "VirtualOSBoot");
                        var hostGroupName = ReadValue<string>(volumeId, "HostGroupName");

                        var dataPartitionDriveLetter = ReadValue<string>(volumeId, "DataPartitionDriveLetter");
                        var dataPartitionPath = ReadValue<string>(volumeId, "DataPartitionPath");
                        var dataPartitionVolumePath = ReadValue<string>(volumeId, "DataPartitionVolumePath");
                        var localRapidRecoveryEnabled = ReadValue<bool>(volumeId, "LocalRapidRecoveryEnabled");

                        netCimConfig.SequenceID = sequenceId;
                        netCimConfig.SequenceName = sequenceName;
                        netCimConfig.SequenceCompleted = sequenceCompleted;

                        netCimConfig.VirtualOSName = virtualOSName;
                        netCimConfig.VirtualOSVersion = virtualOSVersion;
                        // Expects a DateTime.ToBinary value. A missing value gives 0, which maps
                        // to DateTime.MinValue, the same as the default path.
                        netCimConfig.VirtualOSVersionLastModified = DateTime.FromBinary(virtualOSVersionLastModified);
                        netCimConfig.VirtualOSBoot = virtualOSBoot;
                        netCimConfig.HostGroupName = hostGroupName;

                        // Only the first character is kept. Example: "D:" gives 'D'.
                        netCimConfig.DataPartitionDriveLetter = string.IsNullOrEmpty(dataPartitionDriveLetter) ? (char?)null : dataPartitionDriveLetter.ToCharArray().First();
                        // Empty strings become null, so callers only need to test for null.
                        netCimConfig.DataPartitionPath = !string.IsNullOrEmpty(dataPartitionPath) ? dataPartitionPath : null;
                        netCimConfig.DataPartitionVolumePath = !string.IsNullOrEmpty(dataPartitionVolumePath) ? dataPartitionVolumePath : null;
                        netCimConfig.LocalRapidRecoveryEnabled = localRapidRecoveryEnabled;
                        Log.DebugFormat("NetCIM config values successfully read");
                    }
                    else
                    {
                        Log.DebugFormat("Registry path '{0}' not found", RegistryPath);

                        // set default values of the NetConfig
                        netCimConfig.SequenceID = 0;
                        netCimConfig.SequenceName = string.Empty;
                        netCimConfig.SequenceCompleted = false;
                        netCimConfig.VirtualOSName = string.Empty;
                        netCimConfig.VirtualOSVersion = 0;
                        netCimConfig.VirtualOSVersionLastModified = new DateTime();
                        netCimConfig.VirtualOSBoot = false;
                        netCimConfig.HostGroupName = string.Empty;
                        netCimConfig.DataPartitionDriveLetter = null;
                        netCimConfig.DataPartitionPath = null;
                        netCimConfig.DataPartitionVolumePath = null;
                        netCimConfig.LocalRapidRecoveryEnabled = false;
                        Log.Info("Default values for NetCIM config successfully created");
                    }

                    Log.InfoFormat(
                        "NetCIM config successfully read. SequenceID:'{0}' DataPartitionDriveLetter:'{1}', DataPartitionPath:'{2}', DataPartitionVolumePath:'{3}', SequenceCompleted:'{4}'",
                        netCimConfig.SequenceID,
                        netCimConfig.DataPartitionDriveLetter,
                        netCimConfig.DataPartitionPath,
                        netCimConfig.DataPartitionVolumePath,
                        netCimConfig.SequenceCompleted);

                    return netCimConfig;
                }

            }
            catch (Exception exception)
            {
                Log.Error("Read netCIM config failed", exception);

                // Logged, then rethrown, so callers still see conversion and access errors.
                throw;
            }
        }
    }
}
