namespace Velvenor.NetCim6.Agent.Core.WindowsRegistry
{
    using System;
    using System.Reflection;

    using log4net;

    using Microsoft.Win32;

    public class WindowsRegistryHelper : IWindowsRegistryHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public WindowsRegistryHelper()
        {
        }

        /// <summary>
        /// Set the value of the registry key specified by keyPath.
        /// If the value does not exist it will be created automatically.
        /// </summary>
        public void SetRegistryValue(RegistryHive hive, string keyPath, string valueName, object value)
        {
            try
            {
                RegistryKey
                    .OpenBaseKey(hive, RegistryView.Default)
                    .OpenSubKey(keyPath, true)
                    .SetValue(valueName, value);
            }
            catch (Exception exception)
            {
                Log.Error($"Failed to set registry value. Hive: {hive}, KeyPath: {keyPath}, ValueName: {valueName}", exception);
                throw;
            }
        }
    }
}
