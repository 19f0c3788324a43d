using log4net;
using Velvenor.PowerShell.Execution;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Parameter set for removing snapshots. The package path, version and sequence ID select the
    /// virtual OS whose snapshots are removed.
    /// </summary>
    internal class RemoveSnapshotsEnvironment : IEmptyEnvironment
    {
        #region Properties

        /// <summary>
        /// Gets or sets the virtual os package path.
        /// </summary>
        /// <value>
        /// The virtual os package path.
        /// </value>
        public string VirtualOSPackagePath { get; set; }

        /// <summary>
        /// Gets or sets the version of the virtual os.
        /// </summary>
        /// <value>
        /// The version of the virtual os.
        /// </value>
        public int VirtualOSVersion { get; set; }

        /// <summary>
        /// Gets or sets the osd sequence identifier.
        /// </summary>
        /// <value>
        /// The osd sequence identifier.
        /// </value>
        public int OsdSequenceID { get; set; }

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
