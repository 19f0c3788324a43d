using log4net;
using Velvenor.PowerShell.Execution;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Parameter set for creating a mount point. It links the virtual OS volume given by one root
    /// path to the volume given by the other.
    /// </summary>
    internal class CreateNetCimMountPointEnvironment : IEmptyEnvironment
    {
        #region Properties

        /// <summary>
        /// Gets or sets the virtual os os volume root path.
        /// </summary>
        /// <value>
        /// The virtual os os volume root path.
        /// </value>
        public string VirtualOSOSVolumeRootPath { get; set; }

        /// <summary>
        /// Gets or sets the NetCim volume root path.
        /// </summary>
        /// <value>
        /// The NetCim volume root path.
        /// </value>
        public string NetCimVolumeRootPath { get; set; }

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
