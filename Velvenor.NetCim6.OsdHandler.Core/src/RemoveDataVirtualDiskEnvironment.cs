using log4net;
using Velvenor.PowerShell.Execution;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Parameter set for removing a data virtual disk. Only the directory and sequence ID identify
    /// it, unlike recreation, which also needs the package.
    /// </summary>
    internal class RemoveDataVirtualDiskEnvironment : IEmptyEnvironment
    {
        #region Properties

        /// <summary>
        /// Gets or sets the data disk directory path.
        /// </summary>
        /// <value>
        /// The data disk directory path.
        /// </value>
        public string DataDiskDirectoryPath { get; set; }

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
