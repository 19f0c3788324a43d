namespace Velvenor.NetCim6.OsdHandler.Core
{
    using System;
    using System.IO;

    using Velvenor.NetCim6.OsdHandler.BufferedLogging;

    /// <summary>
    /// The handler environment.
    /// </summary>
    public class HandlerEnvironment : IHandlerEnvironment
    {
        private const string PackageDirectory = "Pkg";
        
        private const string DataDirectory = @"Data";

        /// <summary>
        /// Nested under Data, so the data disk folder lives inside DataDirectoryPath.
        /// </summary>
        private const string DataDiskDirectory = @"Data\DataDisk";

        private const string ConfigDirectory = @"Cfg";

        private const string TemporaryDirectory = @"Tmp";

        private const string LogDirectory = @"Log";

        private const string BinDirectory = @"Bin";

        /// <summary>
        /// Initializes a new instance of the <see cref="HandlerEnvironment"/> class.
        /// </summary>
        public HandlerEnvironment()
        {
        }

        /// <summary>
        /// Gets or sets the exec context.
        /// </summary>
        public ExecContext ExecContext { get; set; }

        /// <summary>
        /// Gets or sets the computer architecture.
        /// </summary>
        public ComputerArchitecture ComputerArchitecture { get; set; }

        /// <summary>
        /// Gets or sets the firmware type.
        /// </summary>
        public FirmwareType FirmwareType { get; set; }

        /// <summary>
        /// Gets or sets the smbios guid.
        /// </summary>
        public Guid SMBiosGuid { get; set; }

        /// <summary>
        /// Gets or sets the boot volume root path.
        /// </summary>
        public string BootVolumeRootPath { get; set; }

        /// <summary>
        /// Gets or sets the net cim volume root path.
        /// </summary>
        public string NetCimVolumeRootPath { get; set; }

        /// <summary>
        /// Gets or sets the net cim root directory path.
        /// </summary>
        public string NetCimRootDirectoryPath { get; set; }

        /// <summary>
        /// Gets or sets the net cim root directory real path.
        /// </summary>
        public string NetCimRootDirectoryRealPath { get; set; }

        /// <summary>
        /// Gets or sets the net cim server host name.
        /// </summary>
        public string NetCimServerHostName { get; set; }

        /// <summary>
        /// Gets or sets the net cim server port.
        /// </summary>
        public Int32 NetCimServerPort { get; set; }

        /// <summary>
        /// Gets the data directory path.
        /// </summary>
        public string DataDirectoryPath
        {
            get
            {
                // Every derived path is empty until NetCimRootDirectoryPath is set, which
                // PrepareDiskTask does after loading the volume configuration; tasks running
                // earlier get empty paths, not exceptions.
                return string.IsNullOrEmpty(this.NetCimRootDirectoryPath) ? 
                    string.Empty : Path.Combine(this.NetCimRootDirectoryPath, DataDirectory);
            }
        }

        /// <summary>
        /// Gets the data disk directory path.
        /// </summary>
        public string DataDiskDirectoryPath
        {
            get
            {
                return string.IsNullOrEmpty(this.NetCimRootDirectoryPath) ? 
                    string.Empty : Path.Combine(this.NetCimRootDirectoryPath, DataDiskDirectory);
            }
        }
        /// <summary>
        /// Gets the package directory path.
        /// </summary>
        public string PackageDirectoryPath
        {
            get
            {
                // With root "X:\NetCim" this gives "X:\NetCim\Pkg"; virtual OS files are looked up
                // here by package ID.
                return string.IsNullOrEmpty(this.NetCimRootDirectoryPath) ? string.Empty : Path.Combine(this.NetCimRootDirectoryPath, PackageDirectory);
            }
        }

        /// <summary>
        /// Gets the package directory real path.
        /// </summary>
        public string PackageDirectoryRealPath
        {
            get
            {
                // Built from the real root path, unlike PackageDirectoryPath; with root
                // "X:\NetCim" and real root "D:\NetCim" this gives "D:\NetCim\Pkg" against
                // "X:\NetCim\Pkg". Boot image paths use this one.
                return string.IsNullOrEmpty(this.NetCimRootDirectoryRealPath) ? 
                    string.Empty : Path.Combine(this.NetCimRootDirectoryRealPath, PackageDirectory);
            }
        }

        /// <summary>
        /// Gets the config directory path.
        /// </summary>
        public string ConfigDirectoryPath
        {
            get
            {
                return string.IsNullOrEmpty(this.NetCimRootDirectoryPath) ? string.Empty : Path.Combine(this.NetCimRootDirectoryPath, ConfigDirectory);
            }
        }

        /// <summary>
        /// Gets the temp directory path.
        /// </summary>
        public string TempDirectoryPath
        {
            get
            {
                // RunDeploymentActionTask writes its generated scripts here.
                return string.IsNullOrEmpty(this.NetCimRootDirectoryPath) ? string.Empty : Path.Combine(this.NetCimRootDirectoryPath, TemporaryDirectory);
            }
        }

        /// <summary>
        /// Gets the log directory path.
        /// </summary>
        public string LogDirectoryPath
        {
            get
            {
                // PrepareDiskTask scans this folder for log files before the disk is
                // repartitioned.
                return string.IsNullOrEmpty(this.NetCimRootDirectoryPath) ? string.Empty : Path.Combine(this.NetCimRootDirectoryPath, LogDirectory);
            }
        }

        /// <summary>
        /// Gets the bin directory path.
        /// </summary>
        public string BinDirectoryPath
        {
            get
            {
                return string.IsNullOrEmpty(this.NetCimRootDirectoryPath) ? string.Empty : Path.Combine(this.NetCimRootDirectoryPath, BinDirectory);
            }
        }

        /// <summary>
        /// Gets or sets the package analyser.
        /// </summary>
        public IPackageAnalyser PackageAnalyser { get; set; }

        /// <summary>
        /// Gets or sets the file system helper.
        /// </summary>
        public IFileSystemHelper FileSystemHelper { get; set; }

        /// <summary>
        /// Gets or sets the windows registry helper.
        /// </summary>
        public IWindowsRegistryHelper WindowsRegistryHelper { get; set; }

        /// <summary>
        /// Gets or sets the script environment.
        /// </summary>
        public IScriptEnvironment ScriptEnvironment { get; set; }

        /// <summary>
        /// Gets or sets the host runtime manager.
        /// </summary>
        public IHostRuntimeManagerEx HostRuntimeManager { get; set; }

        /// <summary>
        /// Gets or sets the storage manager.
        /// </summary>
        public IStorageManager StorageManager { get; set; }

        /// <summary>
        /// Gets or sets the task factory.
        /// </summary>
        public ITaskFactory TaskFactory { get; set; }

        /// <summary>
        /// Gets or sets the log agent.
        /// </summary>
        public ILogAgent LogAgent { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether manual processing.
        /// </summary>
        public Boolean ManualProcessing { get; set; }
    }
}
