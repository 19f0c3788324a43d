using System;
using Velvenor.NetCim6.OsdHandler.BufferedLogging;
using Velvenor.PowerShell.Execution;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Holds informations and utility services of the current PreOS or WinPE application domain.
    /// </summary>
    public interface IHandlerEnvironment
    {
        /// <summary>
        /// Set during initialization; most paths below derive from the root and volume paths.
        /// </summary>
        ExecContext ExecContext { get; set; }

        ComputerArchitecture ComputerArchitecture { get; set; }

        FirmwareType FirmwareType { get; set; }

        /// <summary>
        /// Unique identifier of the computer. 
        /// NetCim stores this identifier as additional information in host runtime inventory.
        /// </summary>
        /// <value>The SM bios GUID.</value>
        Guid SMBiosGuid { get; set; }

        string BootVolumeRootPath { get; set; }

        string NetCimVolumeRootPath { get; set; }

        /// <summary>
        /// This instance of OSD Handler is running in an external virtual environment or on a localhost.
        /// This may occur in the scenario of deploying a virtual OS. 
        /// Sometimes the deployer wants to control the deployment process by hand, 
        /// for whatever reason, he just wants to take control of the whole deployment process.
        /// Then the OSD Handler rediretcs the processing to the command line shell.
        /// </summary>
        /// <value><c>true</c> if manual processing; otherwise, <c>false</c>.</value>
        bool ManualProcessing { get; set; }

        string NetCimRootDirectoryPath { get; set; }

        /// <summary>
        /// Real path variants hold the physical location, while the non-real paths may point
        /// through a mount point.
        /// </summary>
        string NetCimRootDirectoryRealPath { get; set; }

        string NetCimServerHostName { get; set; }

        int NetCimServerPort { get; set; }

        string DataDirectoryPath { get; }

        string DataDiskDirectoryPath { get; }

        string PackageDirectoryPath { get; }

        string PackageDirectoryRealPath { get; }

        string ConfigDirectoryPath { get; }

        string TempDirectoryPath { get; }

        string LogDirectoryPath { get; }

        string BinDirectoryPath { get; }

        IPackageAnalyser PackageAnalyser { get; }

        IFileSystemHelper FileSystemHelper { get; }

        IWindowsRegistryHelper WindowsRegistryHelper { get; }

        IScriptEnvironment ScriptEnvironment { get; }

        IHostRuntimeManagerEx HostRuntimeManager { get; }

        IStorageManager StorageManager { get; }

        ITaskFactory TaskFactory { get; }

        ILogAgent LogAgent { get; }
    }
}
