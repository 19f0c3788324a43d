using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Velvenor.NetCim6.BootImage.BootImageTool.Model;
using Velvenor.NetCim6.BootImage.BootImageTool.Service;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Velvenor.NetCim6.BootImage.BootImageTool.ViewModel
{
    /// <summary>
    /// View model for the upload page. Services are resolved through the service locator, so
    /// ViewModelLocator must have set the provider and registered IUploadService and
    /// IMessageService before this constructor runs.
    /// </summary>
    public class UploadViewModel : ViewModelBaseValidation
    {
        #region field declarations

        // can execute variables
        bool canUpload;
        bool canCancel;

        // form enabled
        bool formIsEnabled;

        // fields bound to user interface
        string sourcePath;
        #endregion

        #region constructor
        public UploadViewModel()
        {
            // get upload service from service locator
            uploadService = CommonServiceLocator.ServiceLocator.Current.GetService(typeof(IUploadService)) as IUploadService;
            // The Completed handler marshals to the UI dispatcher. The Started and Progress
            // handlers set bound properties directly on whatever thread raises them.
            uploadService.UploadTaskStarted += UploadService_UploadTaskStarted;
            uploadService.UploadTaskCompleted += UploadService_UploadTaskCompleted;
            uploadService.UploadTaskProgress += UploadService_UploadTaskProgress;

            // get message service from service locator
            messageService = CommonServiceLocator.ServiceLocator.Current.GetService(typeof(IMessageService)) as IMessageService;

            sourcePath = string.Empty;
            progressMessage = string.Empty;
            // The async lambda becomes an async void action. An exception from UploadExecute is
            // not caught here and surfaces on the UI synchronization context.
            uploadCommand = new RelayCommand(async () => await UploadExecute(), () => CanUpload, false);
            cancelCommand = new RelayCommand(() => CancelExecute(), () => CanCancel, false);
            // Subscribed before Validate() so that any ErrorsChanged it raises sets CanUpload
            // through the property.
            this.ErrorsChanged += UploadViewModel_ErrorsChanged;

            // validate
            canUpload = false;
            // Backing fields are set directly, so no CanExecuteChanged is raised here. Validate()
            // below decides the real CanUpload through ErrorsChanged.
            canCancel = false;
            formIsEnabled = true;
            Validate();
        }

        #endregion

        #region properties

        // properties bound to user interface

        // set source path
        [Required]
        [RegularExpression(@"([A-Z]|[a-z])\:\\([A-Za-z-_0-9.()\[\]{}&%\@\+= ]*\\{0,1})*",
            ErrorMessage = "Enter a valid path")]
        public string SourcePath { get { return sourcePath; } set { sourcePath = value; RaisePropertyChanged("SourcePath"); ValidateProperty(value);} }


        // ICommands bound to user interface
        public ICommand UploadCommand { get { return uploadCommand; } }
        public ICommand CancelCommand { get { return cancelCommand; } }

        // shows progress
        string progressMessage;
        public string ProgressMessage { get { return progressMessage; } set { progressMessage = value; RaisePropertyChanged("ProgressMessage"); } }
        #endregion

        #region event handlers

        /// <summary>
        /// Update validity in response to validation changes.
        /// </summary>
        void UploadViewModel_ErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            CanUpload = IsValid;
        }
        #endregion

        #region upload and cancel
        /// <summary>
        /// Checks whether an upload already exists and asks the user if he/she wants to cancel or replace the existing one.
        /// If the user wants to replace the existing one, the upload service is called.
        /// </summary>
        async Task UploadExecute()
        {
            // Short-circuit: the replace prompt appears only when a default boot image exists.
            // Answering No does nothing, and no service event is raised.
            if (!uploadService.DefaultBootImageExists() || messageService.ReplaceExistingBootImage())
            {
                // Button and form state are changed by the service events, not here.
                await uploadService.UploadBootImage(SourcePath);
            }
        }

        /// <summary>
        /// Disables the cancel command.
        /// </summary>
        void CancelExecute()
        {
            CanCancel = false;          
        }
        #endregion

        #region upload service event handlers
        /// <summary>
        /// Shows the message and the progress percentage when it exists.
        /// </summary>
        void UploadService_UploadTaskProgress(object sender, TaskProgressEventArgs e)
        {
            string message = e.Message;
            // A percentage of zero or less adds no suffix. For example, "Uploading" with 45
            // becomes "Uploading (45%)".
            if (e.PercentComplete > 0)
            {
                message += $" ({e.PercentComplete}%)";
            }
            ProgressMessage = message;
        }

        /// <summary>
        /// Gets called when the task is completed - either success or failure - and shows a respective message.
        /// </summary>
        void UploadService_UploadTaskCompleted(object sender, TaskCompletedEventArgs e)
        {
            // BeginInvoke queues the update and returns at once. It needs Application.Current to
            // be non-null.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Re-enables upload whatever the current validation state is.
                CanUpload = true;
                CanCancel = false;
                FormIsEnabled = true;
                // One trailing period is stripped so the fixed ". " joins are not doubled
                // ("Timeout." becomes "Timeout"). On failure both strings must be non-null, or
                // EndsWith throws inside the dispatcher callback.
                ProgressMessage = e.Success ? "Boot image was uploaded successfully." : $"Boot image upload failed. Error message: {(e.ErrorMessage.EndsWith(".") ? e.ErrorMessage.Substring(0, e.ErrorMessage.Length - 1) : e.ErrorMessage)}. Error reason: {(e.ErrorReason.EndsWith(".") ? e.ErrorReason.Substring(0, e.ErrorReason.Length - 1) : e.ErrorReason)}.";
            }));
        }

        /// <summary>
        /// Sets button and form statuses.
        /// </summary>
        void UploadService_UploadTaskStarted(object sender, EventArgs e)
        {
            CanUpload = false;
            CanCancel = true;
            FormIsEnabled = false;
        }
        #endregion

        #region Form is enabled and can execute bindings

        // ICommand
        RelayCommand uploadCommand;
        RelayCommand cancelCommand;

        // service
        IUploadService uploadService;
        IMessageService messageService;

        /// <summary>
        /// Raises only CanExecuteChanged, not PropertyChanged.
        /// </summary>
        public bool CanUpload
        {
            get
            {
                return canUpload;
            }

            set
            {
                canUpload = value;
                // Guard for setter calls made before the constructor has created the command.
                if (uploadCommand != null)
                {
                    uploadCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public bool CanCancel
        {
            get
            {
                return canCancel;
            }

            set
            {
                canCancel = value;
                if (cancelCommand != null)
                {
                    cancelCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public bool FormIsEnabled
        {
            get { return formIsEnabled; }
            // Unlike CanUpload and CanCancel, this property raises PropertyChanged.
            set { formIsEnabled = value; RaisePropertyChanged("FormIsEnabled"); }
        }

        #endregion
    }
}
