using Velvenor.NetCim6.BootImage.BootImageTool.Model.Enumeration;
using System.Security;

namespace Velvenor.NetCim6.BootImage.BootImageTool.Model
{
    /// <summary>
    /// Data holder representing the attributes required to initialize a scenario for BootImageWorkingCopy.
    /// </summary>
    public class BootImageWorkingCopyAttributes
    {
        /// <summary>
        /// Gets or sets the path to the WIM file.
        /// </summary>
        /// <value>
        /// Gets or sets the path to the WIM file.
        /// </value>
        public string WimFilePath { get; set; }

        /// <summary>
        /// Gets or sets the mount path where the WIM file will need to be mounted.
        /// </summary>
        /// <value>
        /// Gets or sets the mount path where the WIM file will need to be mounted.
        /// </value>
        public string MountPath { get; set; }

        /// <summary>
        /// Gets or sets the path to the package file.
        /// </summary>
        /// <value>
        /// Gets or sets the path to the package file.
        /// </value>
        public string PackagePath { get; set; }
    }
}
