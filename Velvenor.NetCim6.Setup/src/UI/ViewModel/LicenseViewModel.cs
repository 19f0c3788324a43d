using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Documents;
using GalaSoft.MvvmLight;
using Velvenor.NetCim6.Setup.UI.Validation;
using System.Reflection;

namespace Velvenor.NetCim6.Setup.UI.ViewModel
{
    /// <summary>
    /// View models the selectable properties and relevant options for a license installation.
    /// </summary>
    public class LicenseViewModel : ViewModelBaseValidation
    {
        private bool licenseAccepted;
        private FlowDocument licenseAgreement;

        public LicenseViewModel()
        {
            // Starting as false makes MustBeTrue report an error, blocking progress until the
            // licence is accepted.
            LicenseAccepted = false;

            LoadLicenseAgreement();
        }

        /// <summary>
        /// Gets or sets a value which indicates whether the EULA has been accepted.
        /// </summary>
        [MustBeTrue]
        public bool LicenseAccepted
        {
            get { return licenseAccepted; }
            set { licenseAccepted = value; RaisePropertyChanged("LicenseAccepted"); ValidateProperty(value, "LicenseAccepted"); }
        }

        /// <summary>
        /// Gets the End User License Agreement (EULA).
        /// </summary>
        public FlowDocument LicenseAgreement
        {
            get { return licenseAgreement; }
            private set { licenseAgreement = value; RaisePropertyChanged("LicenseAgreement"); ValidateProperty(value, "LicenseAgreement"); }
        }

        private void LoadLicenseAgreement()
        {
            var setupAssembly = Assembly.GetExecutingAssembly();
            const string resourceName = "Velvenor.NetCim6.Setup.UI.Resource.EndUserLicenseAgreement.rtf";

            // The document is assigned before the TextRange is made, because the range must point
            // into the same FlowDocument that the view later shows.
            LicenseAgreement = new FlowDocument();

            var licenseTextRange = new TextRange(LicenseAgreement.ContentStart, LicenseAgreement.ContentEnd);

            // The RTF is read from an embedded resource, so the name must match the resource's
            // namespace and path exactly; if no resource has that name, the stream is null and the
            // load fails.
            using (var resourceStream = setupAssembly.GetManifestResourceStream(resourceName))
            {
                licenseTextRange.Load(resourceStream, System.Windows.DataFormats.Rtf);
            }
        }
    }
}
