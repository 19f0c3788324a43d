using log4net;
using Velvenor.PowerShell.Execution;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Parameter set for creating a WinPE boot entry from the boot image package at its real path.
    /// IsDefault is false unless set, so the entry is not made default by default.
    /// </summary>
    internal class CreateBootEntryWinPEEnvironment : IEmptyEnvironment
    {
        #region Properties

        /// <summary>
        /// Gets or sets the real path of the boot image package.
        /// </summary>
        /// <value>
        /// The real path of the boot image package.
        /// </value>
        public string BootImagePackageRealPath { get; set; }

        /// <summary>
        /// Gets or sets the type of the firmware.
        /// </summary>
        /// <value>
        /// The type of the firmware.
        /// </value>
        public FirmwareType FirmwareType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is default
        /// </summary>
        public bool IsDefault { get; set; }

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
