using log4net;
using Velvenor.PowerShell.Execution;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Parameter set for disk preparation. The Apple partition number is 0 unless set.
    /// NativeBootEnabled is false unless set.
    /// </summary>
    internal class PrepareDiskEnvironment : IEmptyEnvironment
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
        /// Gets or sets a value indicating whether [native boot enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [native boot enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool NativeBootEnabled { get; set; }

        /// <summary>
        /// Gets or sets the script path.
        /// </summary>
        /// <value>
        /// The script path.
        /// </value>
        public string ScriptPath { get; set; }

        /// <summary>
        /// Gets or sets the apple computer first available partition number.
        /// </summary>
        /// <value>
        /// The apple computer first available partition number.
        /// </value>
        public int AppleComputerFirstAvailablePartitionNumber { get; set; }

        #endregion
    }
}
