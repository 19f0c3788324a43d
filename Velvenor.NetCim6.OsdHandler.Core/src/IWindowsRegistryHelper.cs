/*
 * Contract for setting, removing and checking registry values addressed by hive, key path and
 * value name.
 */
using Microsoft.Win32;
namespace Velvenor.NetCim6.OsdHandler.Core
{
    public interface IWindowsRegistryHelper
	{
        /// <param name="hive">Currently supported is only Registry.LocalMachine</param>
        void SetRegistryValue(RegistryHive hive, string keyPath, string valueName, object value);
        
        void RemoveRegistryValue(RegistryHive hive, string keyPath, string valueName);

        bool RegistryValueExists(RegistryHive hive, string keyPath, string valueName);
    }
}
