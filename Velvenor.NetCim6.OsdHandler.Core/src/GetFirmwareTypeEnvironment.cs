using log4net;
using Velvenor.PowerShell.Execution;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Parameter set for detecting the firmware type within the given execution context.
    /// </summary>
    internal class GetFirmwareTypeEnvironment : IEmptyEnvironment
    {
        #region Properties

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
