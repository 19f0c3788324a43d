using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security;
using GalaSoft.MvvmLight;
using Velvenor.NetCim6.Setup.UI.Validation;
using System.IO;

namespace Velvenor.NetCim6.Setup.UI.ViewModel
{
    /// <summary>
    /// View models the selectable properties and relevant options for a content-server installation.
    /// </summary>
    public class ContentServerViewModel : ViewModelBaseValidation
    {
        private string installationDirectoryPath;
        private string packageRootDrive;
        private string serviceLoginUserName;
        private string hostNameInternal;
        private string multicastInterfaceIPAddress;
        private string multicastSenderIPAddress;
        /// <summary>
        /// Port and rate fields are ints, so Required never fails on them and they default to 0
        /// until set.
        /// </summary>
        private int multicastCommandPort;
        private int multicastSenderPort;
        private int multicastSenderRate;

        public ContentServerViewModel()
        {
            var availableDrives = new List<string>();

            // Only fixed drives are listed, and each name such as "C:\" is cut to "C:" to match
            // the PackageRootDrive pattern.
            DriveInfo.GetDrives().Where(x => x.DriveType == DriveType.Fixed).ToList().ForEach(x => availableDrives.Add(System.Type.GetType("Mono.Runtime") != null ? "C:" : x.Name.Substring(0, 2)));

            AvailableDrives = availableDrives;

            // The address list is fixed when the view model is built and does not update if
            // adapters change later.
            var ipAddresses = NetworkInfoHelper.GetIPAddresses();

            AvailableIPAddresses = ipAddresses.Select(x => x.ToString());
        }

        /// <summary>
        /// Gets or sets the content-server service login password.
        /// </summary>
        public SecureString ServiceLoginPassword { get; set; }

        /// <summary>
        /// Gets the set of available drive letters.
        /// </summary>
        public IEnumerable<string> AvailableDrives { get; private set; }

        /// <summary>
        /// Gets the set of available IP addresses.
        /// </summary>
        public IEnumerable<string> AvailableIPAddresses { get; private set; }

        /// <summary>
        /// Gets or sets the multicast-sender rate.
        /// </summary>
        [Required]
        public int MulticastSenderRate
        {
            get { return multicastSenderRate; }
            set { multicastSenderRate = value; RaisePropertyChanged("MulticastSenderRate"); ValidateProperty(value, "MulticastSenderRate"); }
        }

        /// <summary>
        /// Gets or sets the multicast-sender port.
        /// </summary>
        [Required]
        public int MulticastSenderPort
        {
            get { return multicastSenderPort; }
            set { multicastSenderPort = value; RaisePropertyChanged("MulticastSenderPort"); ValidateProperty(value, "MulticastSenderPort"); }
        }

        /// <summary>
        /// Gets or sets the multicast-sender IP address.
        /// </summary>
        [Required]
        [RegularExpression("^239\\.(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\.){2}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$", ErrorMessage = "Enter a valid multicast IP address (range: 239.0.0.0 - 239.255.255.255)")]
        public string MulticastSenderIPAddress
        {
            get { return multicastSenderIPAddress; }
            set { multicastSenderIPAddress = value; RaisePropertyChanged("MulticastSenderIPAddress"); ValidateProperty(value, "MulticastSenderIPAddress"); }
        }

        /// <summary>
        /// Gets or sets the multicast-command port.
        /// </summary>
        [Required]
        public int MulticastCommandPort
        {
            get { return multicastCommandPort; }
            set { multicastCommandPort = value; RaisePropertyChanged("MulticastCommandPort"); ValidateProperty(value, "MulticastCommandPort"); }
        }

        /// <summary>
        /// Gets or sets the multicast-interface IP address.
        /// </summary>
        [Required]
        [RegularExpression("^(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$", ErrorMessage = "Enter a valid IP address")]
        public string MulticastInterfaceIPAddress
        {
            get { return multicastInterfaceIPAddress; }
            set { multicastInterfaceIPAddress = value; RaisePropertyChanged("MulticastInterfaceIPAddress"); ValidateProperty(value, "MulticastInterfaceIPAddress"); }
        }

        /// <summary>
        /// Gets or sets the content-server installation directory path.
        /// </summary>
        [Required]
        [RegularExpression("([A-Z]|[a-z])\\:\\\\([A-Za-z-_0-9.()\\[\\]{}&%\\@\\+= ]*\\\\{0,1})*", ErrorMessage = "Enter a valid path")]
        public string InstallationDirectoryPath
        {
            get { return installationDirectoryPath; }
            set { installationDirectoryPath = value; RaisePropertyChanged("InstallationDirectoryPath"); ValidateProperty(value, "InstallationDirectoryPath"); }
        }

        /// <summary>
        /// Gets or sets the package-root drive letter.
        /// </summary>
        [Required]
        [RegularExpression("([A-Z]|[a-z])\\:", ErrorMessage = "Enter a valid drive letter")]
        public string PackageRootDrive
        {
            get { return packageRootDrive; }
            set { packageRootDrive = value; RaisePropertyChanged("PackageRootDrive"); ValidateProperty(value, "PackageRootDrive"); }
        }
        /// <summary>
        /// Gets or sets the host name of the content-server.
        /// </summary>
        [Required]
        public string HostNameInternal
        {
            get { return hostNameInternal; }
            set { hostNameInternal = value; RaisePropertyChanged("HostNameInternal"); ValidateProperty(value, "HostNameInternal"); }
        }
        /// <summary>
        /// Gets or sets the content-server service login user name.
        /// </summary>
        [RegularExpression("^$|(\\w|\\-|\\.)+\\\\(\\w|\\-|\\.)+", ErrorMessage = "Enter a valid user name (Domain\\User)")]
        public string ServiceLoginUserName
        {
            get { return serviceLoginUserName; }
            set { serviceLoginUserName = value; RaisePropertyChanged("ServiceLoginUserName"); ValidateProperty(value, "ServiceLoginUserName"); }
        }
    }

}
