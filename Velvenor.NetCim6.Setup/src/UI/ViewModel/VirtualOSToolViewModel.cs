/*
 * Holds the two folder settings for the virtual OS tool, an install directory and a data folder.
 * Both are required and checked against the same drive-path pattern. Setters store the value
 * first, then notify, then validate, so a rejected path is still kept.
 */
using System.ComponentModel.DataAnnotations;

namespace Velvenor.NetCim6.Setup.UI.ViewModel
{
    public class VirtualOSToolViewModel : ViewModelBaseValidation
    {
        private string installationDirectoryPath;
        private string dataFolderPath;

        public VirtualOSToolViewModel()
        {

        }

        /// <summary>
        /// Whole-string match: E:\Tools\VOS passes. A relative path like Tools\VOS or a UNC path
        /// \\host\share fails because a drive letter and colon must come first.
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

        /// <summary>
        /// Same rule as the install path; nothing here checks that the two folders differ.
        /// </summary>
        [RegularExpression(@"([A-Z]|[a-z])\:\\([A-Za-z-_0-9.()\[\]{}&%\@\+= ]*\\{0,1})*", ErrorMessage = "Enter a valid path")]
        [Required]
        public string DataFolderPath
        {
            get
            {
                return dataFolderPath;
            }
            set
            {
                dataFolderPath = value;
                RaisePropertyChanged("DataFolderPath");
                ValidateProperty(value, "DataFolderPath");
            }
        }
    }
}
