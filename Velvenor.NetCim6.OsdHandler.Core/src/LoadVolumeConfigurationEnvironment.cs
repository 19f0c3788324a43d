using log4net;
using Velvenor.PowerShell.Execution;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Parameter set for loading volume configuration. The firmware type and execution context are
    /// inputs to the script.
    /// </summary>
    internal class LoadVolumeConfigurationEnvironment : IEmptyEnvironment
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
        /// Gets or sets the context.
        /// </summary>
        /// <value>
        /// The context.
        /// </value>
        public ExecContext Context { get; set; }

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
