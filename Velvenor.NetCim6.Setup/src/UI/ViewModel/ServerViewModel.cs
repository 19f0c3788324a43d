/*
 * Holds the main server settings for setup: install path, package root drive, service account,
 * database source and name, and a license key. The constructor fills AvailableDrives once from the
 * machine's fixed drives as two-character names like D:. That is the same form the
 * PackageRootDrive pattern accepts. Each setter stores the value, raises a change notice, then
 * calls ValidateProperty with the value and the property name.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Security;

namespace Velvenor.NetCim6.Setup.UI.ViewModel
{
    public class ServerViewModel : ViewModelBaseValidation
    {
        private string installationDirectoryPath;
        private string packageRootDrive;
        private string serviceLoginUserName;
        private string dbName;
        private string dbDataSource;
        private string licenseKey;

        public ServerViewModel()
        {
            List<string> availableDrives = new List<string>();
            // Only fixed drives are listed. Under Mono (detected by the Mono.Runtime type) each
            // one is added as C:, so two fixed drives give C:, C:. Otherwise a Name such as D:\ is
            // cut to D:, and Substring is evaluated only off Mono.
            DriveInfo.GetDrives()
                .Where(x => x.DriveType == DriveType.Fixed)
                .ToList()
                .ForEach(x => availableDrives.Add(System.Type.GetType("Mono.Runtime") != null ? "C:" : x.Name.Substring(0, 2)));
            
            AvailableDrives = availableDrives;
        }

        /// <summary>
        /// Set only in the constructor; the list is not refreshed if drives change later.
        /// </summary>
        public IEnumerable<string> AvailableDrives { get; private set; }

        /// <summary>
        /// Plain auto-property with no change notice or validation.
        /// </summary>
        public SecureString ServiceLoginPassword { get; set; }

        /// <summary>
        /// Only presence is checked; the key's format is not validated here.
        /// </summary>
        [Required]
        public string LicenseKey
        {
            get
            {
                return licenseKey;
            }
            set
            {
                licenseKey = value;                
                RaisePropertyChanged("LicenseKey");
                ValidateProperty(value, "LicenseKey");
            }
        }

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
        /// Whole-string match: D: passes, while D:\ or DD: fail; an empty value is left to
        /// Required.
        /// </summary>
        [RegularExpression(@"([A-Z]|[a-z])\:", ErrorMessage = "Enter a valid drive letter")]
        [Required]
        public string PackageRootDrive
        {
            get
            {
                return packageRootDrive;
            }
            set
            {
                packageRootDrive = value;
                RaisePropertyChanged("PackageRootDrive");
                ValidateProperty(value, "PackageRootDrive");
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

        /// <summary>
        /// Only Required applies, so any text that is not null, empty or whitespace is accepted as
        /// the data source.
        /// </summary>
        [Required]
        public string DBDataSource
        {
            get
            {
                return dbDataSource;
            }
            set
            {
                dbDataSource = value;                
                RaisePropertyChanged("DBDataSource");
                ValidateProperty(value, "DBDataSource");
            }
        }


        [Required]
        public string DBName
        {
            get
            {
                return dbName;
            }
            set
            {
                dbName = value;
                RaisePropertyChanged("DBName");
                ValidateProperty(value, "DBName");
            }
        }
    }
}
