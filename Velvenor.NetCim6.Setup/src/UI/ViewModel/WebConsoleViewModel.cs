/*
 * Holds the web console's install directory, which must be present and look like a drive-rooted
 * path. Its setter stores the value, raises a change notice, then validates it.
 */
using System.ComponentModel.DataAnnotations;

namespace Velvenor.NetCim6.Setup.UI.ViewModel
{
    public class WebConsoleViewModel : ViewModelBaseValidation
    {
        private string installationDirectoryPath;

        public WebConsoleViewModel()
        {

        }

        /// <summary>
        /// A path with a character outside the allowed class, such as C:\Web#Console, fails the
        /// whole-string match.
        /// </summary>
        [RegularExpression(@"([A-Z]|[a-z])\:\\([A-Za-z-_0-9.()\[\]{}&%\@\+= ]*\\{0,1})*", ErrorMessage = "Enter a valid path")]
        [Required]
        public string InstallationDirectoryPath
        {
            get
            {
                return installationDirectoryPath;
            }
            set
            {
                installationDirectoryPath = value;
                RaisePropertyChanged("InstallationDirectoryPath");
                ValidateProperty(value, "InstallationDirectoryPath");
            }
        }
    }
}
