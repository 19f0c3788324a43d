/*
 * Holds settings shared across components: the server host name, which must be present, and a
 * debug-install switch. Setters store, notify, then validate, in that order.
 */
using System.ComponentModel.DataAnnotations;

namespace Velvenor.NetCim6.Setup.UI.ViewModel
{
    public class SharedSettingsViewModel : ViewModelBaseValidation
    {
        private string netCimServerHostName;
        private bool debugInstallEnabled;
        public SharedSettingsViewModel()
        {

        }

        /// <summary>
        /// Required rejects null, empty and whitespace-only host names; no format check applies.
        /// </summary>
        [Required]
        public string NetCimServerHostName
        {
            get
            {
                return netCimServerHostName;
            }
            set
            {
                netCimServerHostName = value;
                RaisePropertyChanged("NetCimServerHostName");
                ValidateProperty(value, "NetCimServerHostName");
            }
        }


        /// <summary>
        /// Carries no attributes; the setter still follows the store, notify, validate order.
        /// </summary>
        public bool DebugInstallEnabled
        {
            get
            {
                return debugInstallEnabled;
            }
            set
            {
                debugInstallEnabled = value;
                RaisePropertyChanged("DebugInstallEnabled");
                ValidateProperty(value, "DebugInstallEnabled");
            }
        }
    }
}
