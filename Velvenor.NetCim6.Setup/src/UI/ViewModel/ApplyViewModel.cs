/*
 * Holds the state of the apply step. It keeps a list of setup messages, a completion flag
 * validated by MustBeTrue, the current SetupState and a log file path. Callers push progress
 * through AddSetupMessage, and the view can open the log through OpenLogFileCommand.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Velvenor.NetCim6.Setup.UI.Model;
using Velvenor.NetCim6.Setup.UI.Validation;
using System.Windows.Input;

namespace Velvenor.NetCim6.Setup.UI.ViewModel
{
    public class ApplyViewModel : ViewModelBaseValidation
    {
        private ObservableCollection<SetupMessage> messages;
        private bool applyCompleted;
        private SetupState setupState;
        private RelayCommand openLogFileCommand;
        private string logFilePath;

        public ApplyViewModel()
        {
            // The step starts in progress, and Messages starts empty so AddSetupMessage can add to
            // it without a null check.
            SetupState = SetupState.InProgress;
            Messages = new ObservableCollection<SetupMessage>();

            // The command can always run, so the button stays enabled even while LogFilePath is
            // unset.
            openLogFileCommand = new RelayCommand(() => this.OpenLogFile(), () => true);
        }

        [MustBeTrue]
        public bool ApplyCompleted
        {
            get { return applyCompleted; }
            set { applyCompleted = value; RaisePropertyChanged("ApplyCompleted"); ValidateProperty(value, "ApplyCompleted"); }
        }

        public SetupState SetupState
        {
            get { return setupState; }
            set { setupState = value; RaisePropertyChanged("SetupState"); ValidateProperty(value, "SetupState"); }
        }

        public ObservableCollection<SetupMessage> Messages
        {
            get { return messages; }
            private set { messages = value; RaisePropertyChanged("Messages"); ValidateProperty(value, "Messages"); }
        }

        /// <summary>
        /// Wraps the text and error flag in a SetupMessage and appends it to the shared Messages
        /// collection.
        /// </summary>
        public void AddSetupMessage(string message, bool isError = false)
        {
            var setMessage = new SetupMessage
            {
                Message = message,
                IsError = isError
            };

            var messages = Messages;

            messages.Add(setMessage);

            // NOTE: Reassigning the collection forces PropertyChanged firing for Messages.
            Messages = messages;
        }

        public ICommand OpenLogFileCommand { get { return this.openLogFileCommand; } }


        /// <summary>
        /// Gets or sets the log file path
        /// </summary>

        public string LogFilePath
        {
            get
            {
                return this.logFilePath;
            }

            set
            {
                this.logFilePath = value;
                RaisePropertyChanged("LogFilePath");
                this.ValidateProperty(value, "LogFilePath");
            }
        }

        /// <summary>
        /// Starts Explorer with the log file selected. If LogFilePath is C:\Logs\setup.log, the
        /// arguments are /select,"C:\Logs\setup.log". Any exception from starting the process is
        /// swallowed, so the command gives no feedback when it fails.
        /// </summary>
        private void OpenLogFile()
        {
            try
            {
                Process process = new Process();
                process.StartInfo = new ProcessStartInfo();
                process.StartInfo.FileName = "explorer";
                process.StartInfo.Arguments = string.Format("/select,\"{0}\"", this.LogFilePath);
                process.Start();
            }
            catch
            { }
        }

    }
}
