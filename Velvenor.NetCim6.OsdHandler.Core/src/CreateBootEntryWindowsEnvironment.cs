using log4net;
using Velvenor.PowerShell.Execution;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Parameter set for creating a Windows boot entry. FirmwareType and Type are plain strings
    /// here, unlike the enums in the other environments, so their text must match whatever the
    /// script expects. Package path, version and sequence ID identify the virtual OS image to boot.
    /// IsDefault and NativeBootEnabled are false unless set.
    /// </summary>
    internal class CreateBootEntryWindowsEnvironment : IEmptyEnvironment
    {
        #region Properties

        /// <summary>
        /// Gets or sets the type of the firmware.
        /// </summary>
        /// <value>
        /// The type of the firmware.
        /// </value>
        public string FirmwareType { get; set; }

        /// <summary>
        /// Gets or sets the os volume root path.
        /// </summary>
        /// <value>
        /// The os volume root path.
        /// </value>
        public string OSVolumeRootPath { get; set; }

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
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the os version.
        /// </summary>
        /// <value>
        /// The os version.
        /// </value>
        public string OSVersion { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [native boot enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [native boot enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool NativeBootEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is default.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is default; otherwise, <c>false</c>.
        /// </value>
        public bool IsDefault { get; set; }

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
