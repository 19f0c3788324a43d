using System.ComponentModel.DataAnnotations;
using GalaSoft.MvvmLight;

namespace Velvenor.NetCim6.Setup.UI.ViewModel
{
    /// <summary>
    /// View models the selectable properties and relevant options for a boot-image installation.
    /// </summary>
    public class BootImageToolViewModel : ViewModelBaseValidation
    {
        private string toolInstallationDirectoryPath;
        private string osdHandlerBinariesInstallationDirectoryPath;

        public BootImageToolViewModel()
        {
        }

        /// <summary>
        /// Gets or sets the boot-image tool installation directory path.
        /// </summary>
        [Required]
        [RegularExpression("([A-Z]|[a-z])\\:\\\\([A-Za-z-_0-9.()\\[\\]{}&%\\@\\+= ]*\\\\{0,1})*", ErrorMessage = "Enter a valid path")]
        public string ToolInstallationDirectoryPath
        {
            get { return toolInstallationDirectoryPath; }
            // Both paths are required and must start with a drive letter and a colon-backslash;
            // "D:\Boot" passes, while "" fails the Required check.
            set { toolInstallationDirectoryPath = value; RaisePropertyChanged("ToolInstallationDirectoryPath"); ValidateProperty(value, "ToolInstallationDirectoryPath"); }
        }

        /// <summary>
        /// Gets or sets the OSD Handler binaries installation directory path.
        /// </summary>
        [Required]
        [RegularExpression("([A-Z]|[a-z])\\:\\\\([A-Za-z-_0-9.()\\[\\]{}&%\\@\\+= ]*\\\\{0,1})*", ErrorMessage = "Enter a valid path")]
        public string OsdHandlerBinariesInstallationDirectoryPath
        {
            get { return osdHandlerBinariesInstallationDirectoryPath; }
            set { osdHandlerBinariesInstallationDirectoryPath = value; RaisePropertyChanged("OsdHandlerBinariesInstallationDirectoryPath"); ValidateProperty(value, "OsdHandlerBinariesInstallationDirectoryPath"); }
        }
    }

}
