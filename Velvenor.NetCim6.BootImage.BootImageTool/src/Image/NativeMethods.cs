using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Velvenor.NetCim6.BootImage.BootImageTool.Image
{
    /// <summary>
    /// Loads and unloads a registry hive file under a key of HKEY_LOCAL_MACHINE (advapi32); both return a Win32
    /// error code, 0 on success. Under Mono, whose registry is emulated and can't open hive files, the emulated
    /// key HKEY_LOCAL_MACHINE\subKey stands for the loaded hive: it must be there, and it is kept on unload.
    /// </summary>
    internal static class NativeMethods
    {
        private const int ErrorFileNotFound = 2;

        internal static readonly UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);

        internal static int RegLoadKey(UIntPtr hKey, string subKey, string file)
        {
            if (Type.GetType("Mono.Runtime") == null)
            {
                return RegLoadKeyW(hKey, subKey, file);
            }
            using (var key = Registry.LocalMachine.OpenSubKey(subKey))
            {
                return File.Exists(file) && key != null ? 0 : ErrorFileNotFound;
            }
        }

        internal static int RegUnLoadKey(UIntPtr hKey, string subKey)
        {
            return Type.GetType("Mono.Runtime") == null ? RegUnLoadKeyW(hKey, subKey) : 0;
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegLoadKeyW(UIntPtr hKey, string lpSubKey, string lpFile);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegUnLoadKeyW(UIntPtr hKey, string lpSubKey);
    }
}
