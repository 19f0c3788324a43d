using log4net;
using Velvenor.PowerShell.Execution;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Parameter set for removing the OS setup hook. MountRegistry is false unless set.
    /// </summary>
    internal class RemoveOSSetupHookEnvironment : IEmptyEnvironment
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
        /// Gets or sets a value indicating whether [mount registry].
        /// </summary>
        /// <value>
        /// <c>true</c> if [mount registry]; otherwise, <c>false</c>.
        /// </value>
        public bool MountRegistry { get; set; }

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
