using Velvenor.NetCim6.BootImage.BootImageTool.Model.Enumeration;
using System.Security;

namespace Velvenor.NetCim6.BootImage.BootImageTool.Model
{
    /// <summary>
    /// Data holder representing all attributes required by the BootImageTool.
    /// </summary>
    public class BootImageCreationAttributes
    {
        /// <summary>
        /// Gets or sets the path of the Windows ADK installation folder.
        /// </summary>
        /// <value>
        /// Gets or sets the path of the Windows ADK installation folder.
        /// </value>
        public string AdkInstallationPath { get; set; }

        /// <summary>
        /// Gets or sets the architecture of the boot image.
        /// </summary>
        /// <value>
        /// The architecture of the boot image.
        /// </value>
        public BootImageArchitecture Architecture { get; set; }

        /// <summary>
        /// Gets or sets the keyboard layout ID.
        /// </summary>
        /// <value>
        /// The keyboard layout ID.
        /// </value>
        public int KeyboardLayoutID { get; set; }

        /// <summary>
        /// Gets or sets the path of the drivers source folder.
        /// </summary>
        /// <value>
        /// The drivers source path.
        /// </value>
        public string DriversSourcePath { get; set; }

        /// <summary>
        /// Gets or sets the path to the PXE files.
        /// </summary>
        /// <value>
        /// Gets or sets the path to the PXE files.
        /// </value>
        public string PxeFilesPath { get; set; }

        /// <summary>
        /// Gets or sets the path where the final wim file will be placed.
        /// </summary>
        /// <value>
        /// Gets or sets the path where the final wim file will be placed.
        /// </value>
        public string OutputPath { get; set; }

        /// <summary>
        /// Gets or sets the User Name.
        /// </summary>
        /// <value>
        /// The User Name.
        /// </value>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the Secure Password.
        /// </summary>
        /// <value>
        /// The Secure Password.
        /// </value>
        public SecureString SecurePassword { get; set; }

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
    }
}
