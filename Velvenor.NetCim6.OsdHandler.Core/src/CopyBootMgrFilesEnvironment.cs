using log4net;
using Velvenor.PowerShell.Execution;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Parameter set for copying boot manager files. The firmware type is typed here, whereas the
    /// boot entry environment takes it as a string.
    /// </summary>
    internal class CopyBootMgrFilesEnvironment : IEmptyEnvironment
    {
        #region Properties

        /// <summary>
        /// Gets or sets the type of the firmware.
        /// </summary>
        /// <value>
        /// The type of the firmware.
        /// </value>
        public FirmwareType FirmwareType { get; set; }

        /// <summary>
        /// Gets or sets the boot volume root path.
        /// </summary>
        /// <value>
        /// The boot volume root path.
        /// </value>
        public string BootVolumeRootPath { get; set; }

        /// <summary>
        /// Gets or sets the os volume root path.
        /// </summary>
        /// <value>
        /// The os volume root path.
        /// </value>
        public string OSVolumeRootPath { get; set; }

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
