using log4net;
using Velvenor.PowerShell.Execution;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Parameter set passed to the driver-application script. Paths are passed unchecked; the
    /// script must cope with null or empty values.
    /// </summary>
    internal class ApplyDriversEnvironment : IEmptyEnvironment
    {
        /// <summary>
        /// Gets or sets the driver collection package path.
        /// </summary>
        /// <value>
        /// The driver collection package path.
        /// </value>
        public string DriverCollectionPackagePath { get; set; }

        /// <summary>
        /// Gets or sets the os volume root path.
        /// </summary>
        /// <value>
        /// The os volume root path.
        /// </value>
        public string OSVolumeRootPath { get; set; }

        /// <summary>
        /// Gets or sets the os sequence identifier.
        /// </summary>
        /// <value>
        /// The os sequence identifier.
        /// </value>
        public int OSDSequenceID { get; set; }

        /// <summary>
        /// Gets or sets the path to NetCim log directory.
        /// </summary>
        /// <value>
        /// The path to NetCim log directory.
        /// </value>
        public string NetCimLogPath { get; set; }

        /// <summary>
        /// Gets or sets the path to NetCim temp directory.
        /// </summary>
        /// <value>
        /// The path to NetCim temp directory.
        /// </value>
        public string NetCimTempPath { get; set; }

        /// <summary>
        /// Gets or sets the script path.
        /// </summary>
        /// <value>
        /// The script path.
        /// </value>
        public string ScriptPath { get; set; }
    }
}
