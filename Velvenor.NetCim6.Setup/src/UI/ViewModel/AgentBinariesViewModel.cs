using System.ComponentModel.DataAnnotations;
using GalaSoft.MvvmLight;

namespace Velvenor.NetCim6.Setup.UI.ViewModel
{
    /// <summary>
    /// View models the selectable properties and relevant options for an agent-binaries installation.
    /// </summary>
    public class AgentBinariesViewModel : ViewModelBaseValidation
    {
        private string installationDirectoryPath;

        public AgentBinariesViewModel()
        {
        }

        /// <summary>
        /// Gets or sets the agent-binaries installation directory path.
        /// </summary>
        [Required]
        [RegularExpression("([A-Z]|[a-z])\\:\\\\([A-Za-z-_0-9.()\\[\\]{}&%\\@\\+= ]*\\\\{0,1})*", ErrorMessage = "Enter a valid path")]
        public string InstallationDirectoryPath
        {
            get { return installationDirectoryPath; }
            // Validation runs after the change notification, so the UI first sees the new value
            // and then its error state; e.g. "C:\Tools" matches the pattern, while "Tools" fails
            // it.
            set { installationDirectoryPath = value; RaisePropertyChanged("InstallationDirectoryPath"); ValidateProperty(value, "InstallationDirectoryPath"); }
        }
    }
}
