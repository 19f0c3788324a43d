/*
 * Declares a helper that writes a named value under a registry key in a chosen hive.
 */
using Microsoft.Win32;

namespace Velvenor.NetCim6.Agent.Core.WindowsRegistry
{
    public interface IWindowsRegistryHelper
    {
        void SetRegistryValue(RegistryHive hive, string keyPath, string valueName, object value);
    }
}
