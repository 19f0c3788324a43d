/*
 * Holds the PXE server settings that setup edits: an install path, a service account and two
 * switches. Each setter stores the value, raises a change notice with the property name, then
 * calls ValidateProperty with the value and that name. The DataAnnotations attributes above each
 * property state its rules.
 */
using System.ComponentModel.DataAnnotations;
using System.Security;

namespace Velvenor.NetCim6.Setup.UI.ViewModel
{
    public class PxeServerViewModel : ViewModelBaseValidation
    {
        private string installationDirectoryPath;
        private string serviceLoginUserName;
        private bool useDhcpPort;
        private bool supportUnknownClients;

        public PxeServerViewModel()
        {

        }

        /// <summary>
        /// Plain auto-property: setting the password raises no change notice and calls no
        /// validation, unlike the other properties.
        /// </summary>
        public SecureString ServiceLoginPassword { get; set; }

        /// <summary>
        /// RegularExpression must match the whole string. For example, C:\Program Files\Pxe passes
        /// as a drive letter, a colon and a backslash, followed by segments of allowed characters
        /// that each end in an optional backslash. That attribute lets null or empty through, and
        /// Required catches them.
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
                // The value is stored even when it fails validation, so an invalid path stays in
                // the field.
                installationDirectoryPath = value;                                         
                RaisePropertyChanged("InstallationDirectoryPath");
                ValidateProperty(value, "InstallationDirectoryPath");
            }
        }

        [RegularExpression(@"^$|(\w|\-|\.)+\\(\w|\-|\.)+", ErrorMessage = "Enter a valid user name (Domain\\User)")]
        public string ServiceLoginUserName
        {
            get
            {
                return serviceLoginUserName;
            }
            set
            {
                serviceLoginUserName = value;
                RaisePropertyChanged("ServiceLoginUserName");
                ValidateProperty(value, "ServiceLoginUserName");
            }
        }

        public bool SupportUnknownClients
        {
            get
            {
                return supportUnknownClients;
            }
            set
            {
                supportUnknownClients = value;
                RaisePropertyChanged("SupportUnknownClients");
                // This bool carries no validation attributes; the setter still follows the store,
                // notify, validate order.
                ValidateProperty(value, "SupportUnknownClients");
            }
        }

        public bool UseDhcpPort
        {
            get
            {
                return useDhcpPort;
            }
            set
            {
                useDhcpPort = value;
                RaisePropertyChanged("UseDhcpPort");
                ValidateProperty(value, "UseDhcpPort");
            }
        }
    }
}
