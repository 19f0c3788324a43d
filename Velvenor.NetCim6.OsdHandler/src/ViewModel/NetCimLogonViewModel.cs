/*
 * Enables a logon command only while the required user name passes validation. The constructor
 * ties the command's CanExecute to CanLogon, subscribes to ErrorsChanged and validates once. Each
 * change in validation errors then copies IsValid into CanLogon. Running the command disables it
 * and calls the host registration service's Logon on a background task, and CanLogon stays false
 * until CompletedLogon sets it back.
 */
using Velvenor.NetCim6.OsdHandler.Service;
using GalaSoft.MvvmLight.Command;
using CommonServiceLocator;
using System.Windows.Input;

namespace Velvenor.NetCim6.OsdHandler.ViewModel
{
    public class NetCimLogonViewModel : ViewModelBaseValidation
    {
        private RelayCommand logonCommand;
        private string userName;
        private bool canLogon;

        public NetCimLogonViewModel()
        {
            logonCommand = new RelayCommand(() => Logon(), () => CanLogon);

            ErrorsChanged += NetCimLogonViewModel_ErrorsChanged;

            // Runs after the ErrorsChanged subscription so that any errors this first check raises
            // already reach the handler and set CanLogon.
            Validate();
        }

        public bool CanLogon
        {
            get
            {
                return (canLogon);
            }
            set
            {
                canLogon = value;

                // The null check covers a set made before the command exists;
                // RaiseCanExecuteChanged makes bound controls query CanLogon again.
                if (logonCommand != null)
                {
                    logonCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public ICommand LogonCommand
        {
            get
            {
                return (logonCommand);
            }
        }

        [System.ComponentModel.DataAnnotations.Required]
        public string UserName
        {
            get
            {
                return (userName);
            }
            set
            {
                userName = value;
                RaisePropertyChanged("UserName");
                ValidateProperty(value, "UserName");
            }
        }

        private void StartedLogon()
        {
            CanLogon = false;
        }

        public void CompletedLogon()
        {
            CanLogon = true;
        }

        private void Logon()
        {
            StartedLogon();
            // Task.Run keeps the UI thread free while Logon runs.
            System.Threading.Tasks.Task.Run(() =>
            {
                IHostRegistrationService regService = ServiceLocator.Current.GetService(typeof(IHostRegistrationService)) as IHostRegistrationService;
                regService.Logon();
            });
        }

        void NetCimLogonViewModel_ErrorsChanged(object sender, System.ComponentModel.DataErrorsChangedEventArgs e)
        {
            CanLogon = base.IsValid;
        }
    }
}
