using Velvenor.PowerShell.Execution;

namespace Velvenor.NetCim6.Agent.Core
{
    /// <summary>
    /// Represents a mounting criteria.
    /// </summary>
    class MountDataPartitionEnvironment : IEmptyEnvironment
    {
        #region Properties
        /// <summary>
        /// Gets or sets the absolute file path of the data partition .VHD.
        /// </summary>
        /// <value>The data partition absolute file path.</value>
        public string DataPartitionFilePath { get; set; }

        /// <summary>
        /// Gets or sets the volume path for the data partition.
        /// </summary>
        /// <value>The data partition volume path.</value>
        public string DataPartitionVolumePath { get; set; }

        /// <summary>
        /// Gets or sets the drive letter for the data partition.
        /// </summary>
        /// <value>The data partition drive letter.</value>
        public string DataPartitionDriveLetter { get; set; }

        /// <summary>
        /// Gets or sets the script path.
        /// </summary>
        /// <value>The script path.</value>
        public string ScriptPath { get; set; }

        #endregion

        #region Constructor
        /// <summary>
        /// Creates an instance of <c>MountDataPartitionEnvironment</c>.
        /// </summary>
        public MountDataPartitionEnvironment() { }

        #endregion
    }
}
