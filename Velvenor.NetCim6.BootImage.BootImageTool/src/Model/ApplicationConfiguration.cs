using Microsoft.Win32;
using System.Security;
using System.IO.Compression;

namespace Velvenor.NetCim6.BootImage.BootImageTool.Model
{
    /// <summary>
    /// Configuration properties for the BootImageTool.
    /// </summary>
	public class ApplicationConfiguration
	{
		/// <summary>
        /// Gets or sets the path to the Windows ADK installation.
        /// </summary>
        /// <value>
        /// Gets or sets the path to the Windows ADK installation.
        /// </value>
		public string AdkInstallationPath { get; set; }

        /// <summary>
        /// Gets or sets the path to the additional tools to be included in the boot image, such as the CLI client.
        /// </summary>
        /// <value>
        /// Gets or sets the path to the additional tools to be included in the boot image.
        /// </value>
        public string AdditionalToolsPath { get; set; }

        /// <summary>
        /// Gets or sets the path to the OSD Handler Tool.
        /// </summary>
        /// <value>
        /// Gets or sets the path to the OSD Handler Tool.
        /// </value>
        public string OsdHandlerPath { get; set; }

        /// <summary>
        /// Gets or sets the management server.
        /// </summary>
        /// <value>
        /// Gets or sets the management server.
        /// </value>
        public string ManagementServer { get; set; }

        /// <summary>
        /// Gets or sets the path to the file containing the background image for the boot environment.
        /// </summary>
        /// <value>
        /// Gets or sets the path to the file containing the background image for the boot environment.
        /// </value>
        public string WinPEBackgroundImagePath { get; set; }

        /// <summary>
        /// Gets or sets the path to the folder where the PXE files need to be copied to.
        /// </summary>
        /// <value>
        /// Gets or sets the folder where the PXE files need to be copied to.
        /// </value>
        public string PxeFilesPath { get; set; }
	}
}
