using log4net;
using Velvenor.PowerShell.Execution;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Parameter set for recreating the boot configuration store on the boot volume for the given
    /// firmware type.
    /// </summary>
    internal class RecreateBcdStoreEnvironment : IEmptyEnvironment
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
        /// Gets or sets the script path.
        /// </summary>
        /// <value>
        /// The script path.
        /// </value>
        public string ScriptPath { get; set; }

        #endregion
    }
}
