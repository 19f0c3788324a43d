using log4net;
using Velvenor.PowerShell.Execution;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Parameter set for pagefile configuration on the OS volume given by OSVolumeRootPath.
    /// </summary>
    internal class ConfigurePagefileEnvironment : IEmptyEnvironment
    {
        #region Properties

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
