using log4net;
using Velvenor.PowerShell.Execution;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Parameter set for recreating a data virtual disk. The disk lives under DataDiskDirectoryPath
    /// and is tied to a virtual OS by package path, version and sequence ID. MaximumSizeInGigaBytes
    /// is 0 unless set.
    /// </summary>
    internal class RecreateDataVirtualDiskEnvironment : IEmptyEnvironment
    {
        #region Properties

        /// <summary>
        /// Gets or sets the data disk directory path.
        /// </summary>
        /// <value>
        /// The data disk directory path.
        /// </value>
        public string DataDiskDirectoryPath { get; set; }

        /// <summary>
        /// Gets or sets the virtual os package path.
        /// </summary>
        /// <value>
        /// The virtual os package path.
        /// </value>
        public string VirtualOSPackagePath { get; set; }

        /// <summary>
        /// Gets or sets the version of the virtual os.
        /// </summary>
        /// <value>
        /// The version of the virtual os.
        /// </value>
        public int VirtualOSVersion { get; set; }

        /// <summary>
        /// Gets or sets the osd sequence identifier.
        /// </summary>
        /// <value>
        /// The osd sequence identifier.
        /// </value>
        public int OsdSequenceID { get; set; }

        /// <summary>
        /// Gets or sets the maximum size in giga bytes.
        /// </summary>
        /// <value>
        /// The maximum size in giga bytes.
        /// </value>
        public int MaximumSizeInGigaBytes { get; set; }

        /// <summary>
        /// Gets or sets the script path.
        /// </summary>
        /// <value>
        /// The script path.
        /// </value>
        public string ScriptPath { get; set; }

        #endregion
    }
}
