/*
 * Backs a recovery confirmation screen with three commands: confirm, confirm and boot, and cancel.
 * Both confirm commands go through Confirm, which disables the commands and hands the request to
 * IBootMenuService on a worker thread. If that task faults, its continuation re-enables the
 * commands; on success they stay disabled until CompletedConfirm is called. Cancel calls the
 * service directly. Validation results from the base class feed CanConfirm, and PasswordRequired
 * controls whether the management password field is shown.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CommonServiceLocator;
using Velvenor.NetCim6.OsdHandler.Core;
using Velvenor.NetCim6.OsdHandler.Model;
using Velvenor.NetCim6.OsdHandler.Service;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Velvenor.NetCim6.OsdHandler.ViewModel
{
    public class ConfirmRecoveryViewModel : ViewModelBaseValidation
    {
        private RelayCommand confirmCommand;
        private RelayCommand confirmAndBootCommand;
        private RelayCommand cancelCommand;

        private bool canConfirm;
        private bool canCancel;

        private bool passwordRequired;

        private OsdSequence osdSequence;

        public ConfirmRecoveryViewModel()
        {
            // These run before the commands are created; the null checks in the setters let them
            // run without raising CanExecuteChanged on a missing command.
            CanCancel = true;
            CanConfirm = true;

            confirmCommand = new RelayCommand(() => Confirm(false), () => CanConfirm);
            confirmAndBootCommand = new RelayCommand(() => Confirm(true), () => CanConfirm);
            cancelCommand = new RelayCommand(() => Cancel(), () => CanCancel);

            // Subscribed before Validate, so any ErrorsChanged raised by the first validation
            // already updates CanConfirm.
            ErrorsChanged += HostPasswordViewModel_ErrorsChanged;

            Validate();

        }

        public Visibility ManagementPasswordVisibility
        {
            get
            {
                if (!PasswordRequired)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        public bool PasswordRequired
        {
            get { return passwordRequired; }
            set
            {
                passwordRequired = value;
                RaisePropertyChanged("PasswordRequired");
                // ManagementPasswordVisibility has no backing field, so its change notice must be
                // raised here whenever PasswordRequired changes.
                RaisePropertyChanged(() => ManagementPasswordVisibility);
            }
        }

        public OsdSequence OsdSequence
        {
            get { return osdSequence; }
            set
            {
                osdSequence = value;
                RaisePropertyChanged("OsdSequence");
            }
        }

        public bool CanCancel
        {
            get { return canCancel; }
            set
            {
                canCancel = value;
                if (cancelCommand != null)
                    cancelCommand.RaiseCanExecuteChanged();
            }
        }

        public bool CanConfirm
        {
            get { return canConfirm; }
            set
            {
                canConfirm = value;
                // Both confirm commands are created together in the constructor, so checking one
                // of them covers both.
                if (confirmCommand != null)
                {
                    confirmCommand.RaiseCanExecuteChanged();
                    confirmAndBootCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public ICommand ConfirmCommand
        {
            get { return confirmCommand; }
        }

        public ICommand ConfirmAndBootCommand
        {
            get { return confirmAndBootCommand; }
        }

        public ICommand CancelCommand
        {
            get { return cancelCommand; }
        }

        private void StartedConfirm()
        {
            CanConfirm = false;
            CanCancel = false;
        }

        /// <summary>
        /// Public because Confirm only re-enables the commands when the service call fails; after a
        /// success they stay disabled until this is called.
        /// </summary>
        public void CompletedConfirm()
        {
            CanConfirm = true;
            CanCancel = true;
        }

        private void Confirm(bool bootAfterRecovery)
        {
            StartedConfirm();
            // Runs off the UI thread and is not awaited; a failure calls CompletedConfirm on the UI
            // thread so the buttons are enabled again.
            Task.Run(() => ServiceLocator.Current.GetInstance<IBootMenuService>().ConfirmRecovery(bootAfterRecovery))
                .ContinueWith(t => { var error = t.Exception; CompletedConfirm(); }, CancellationToken.None,
                    TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void Cancel()
        {
            // Runs synchronously on the calling thread and leaves CanCancel and CanConfirm
            // unchanged.
            ServiceLocator.Current.GetInstance<IBootMenuService>().CancelRecovery();
        }


        private void HostPasswordViewModel_ErrorsChanged(object sender, System.ComponentModel.DataErrorsChangedEventArgs e)
        {
            // Any validation change recomputes CanConfirm, but keeps it off while a confirm started by
            // StartedConfirm is still running.
            CanConfirm = IsValid && CanCancel;
        }
    }
}
