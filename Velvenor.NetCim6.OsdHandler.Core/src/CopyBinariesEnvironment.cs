using log4net;
using Velvenor.PowerShell.Execution;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Parameter set for copying binaries from BinariesPath by the script at ScriptPath.
    /// </summary>
    internal class CopyBinariesEnvironment : IEmptyEnvironment
    {
        #region Properties

        /// <summary>
        /// Gets or sets the binaries path.
        /// </summary>
        /// <value>
        /// The binaries path.
        /// </value>
        public string BinariesPath { get; set; }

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
