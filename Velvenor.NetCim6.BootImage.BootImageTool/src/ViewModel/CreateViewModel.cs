/*
 * Drives the create page: its Required properties feed the base class's validation, and each
 * ErrorsChanged recomputes CanCreate, which enables the create command. When a creation starts,
 * IBootImageService's started event disables the form and enables cancel, and its completed event
 * restores both and shows the result. CreateExecute checks the output and drivers folders, then
 * passes a new cancellation token to the service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Velvenor.NetCim6.BootImage.BootImageTool.Model;
using Velvenor.NetCim6.BootImage.BootImageTool.Model.Enumeration;
using Velvenor.NetCim6.BootImage.BootImageTool.Service;

namespace Velvenor.NetCim6.BootImage.BootImageTool.ViewModel
{
    /// <summary>
    /// View model for the create page: takes the image settings and the server login from the user, the ADK and
    /// file paths from the configuration, and creates the boot image through IBootImageService.
    /// </summary>
    public class CreateViewModel : ViewModelBaseValidation
    {
        /// <summary>
        /// Starts false and is first set by the Validate call at the end of the constructor.
        /// </summary>
        bool canCreate;
        bool canCancel;
        bool formIsEnabled = true;
        /// <summary>
        /// Starts empty, which Required rejects, so creation stays disabled until an output path is
        /// entered.
        /// </summary>
        string outputPath = string.Empty;
        string driversSourcePath;
        string userName = string.Empty;
        string progressMessage = string.Empty;
        /// <summary>
        /// Replaced for each creation; the cancel command only reaches it while CanCancel is true,
        /// which the started event sets.
        /// </summary>
        CancellationTokenSource cancellation;

        IBootImageService bootImageService;
        IConfigurationService configurationService;
        IMessageService messageService;
        RelayCommand<ICreateActions> createCommand;
        RelayCommand cancelCommand;

        public CreateViewModel()
        {
            bootImageService = CommonServiceLocator.ServiceLocator.Current.GetService(typeof(IBootImageService)) as IBootImageService;
            configurationService = CommonServiceLocator.ServiceLocator.Current.GetService(typeof(IConfigurationService)) as IConfigurationService;
            messageService = CommonServiceLocator.ServiceLocator.Current.GetService(typeof(IMessageService)) as IMessageService;
            // While a creation runs, create and the form are disabled and cancel is enabled.
            bootImageService.BootImageTaskStarted += (sender, e) => { CanCreate = false; CanCancel = true; FormIsEnabled = false; };
            // For example, PercentComplete 40 with message Copying files shows Copying files
            // (40%); at 0 only the message shows.
            bootImageService.BootImageTaskProgress += (sender, e) => ProgressMessage = e.PercentComplete > 0 ? $"{e.Message} ({e.PercentComplete}%)" : e.Message;
            bootImageService.BootImageTaskCompleted += BootImageService_BootImageTaskCompleted;

            Architecture = BootImageArchitecture.x64;
            KeyboardLayoutID = CultureInfo.CurrentCulture.KeyboardLayoutId;
            // Runs only while CanCreate is true; the parameter supplies the password through
            // ICreateActions.
            createCommand = new RelayCommand<ICreateActions>(async actions => await CreateExecute(actions), actions => CanCreate, false);
            // CanCancel is cleared first, which disables the cancel command before the token is
            // cancelled.
            cancelCommand = new RelayCommand(() => { CanCancel = false; cancellation.Cancel(); }, () => CanCancel, false);
            // Subscribed before Validate, so the first validation already sets CanCreate.
            ErrorsChanged += (sender, e) => CanCreate = IsValid;
            // Checks OutputPath and UserName, the properties here with a validation attribute;
            // both start empty, so CanCreate ends false.
            Validate();
        }

        public IEnumerable<BootImageArchitecture> Architectures { get { return (BootImageArchitecture[])Enum.GetValues(typeof(BootImageArchitecture)); } }

        /// <summary>
        /// The keyboard layouts offered: one for each specific culture, by its KeyboardLayoutId.
        /// </summary>
        public IEnumerable<CultureInfo> KeyboardLayouts { get { return CultureInfo.GetCultures(CultureTypes.SpecificCultures).OrderBy(c => c.DisplayName); } }

        public BootImageArchitecture Architecture { get; set; }

        public int KeyboardLayoutID { get; set; }

        /// <summary>
        /// ValidateProperty takes the name OutputPath from CallerMemberName, which in a setter is
        /// the property's name.
        /// </summary>
        [Required]
        public string OutputPath { get { return outputPath; } set { outputPath = value; RaisePropertyChanged("OutputPath"); ValidateProperty(value); } }

        /// <summary>
        /// Optional: without it no drivers are added.
        /// </summary>
        public string DriversSourcePath { get { return driversSourcePath; } set { driversSourcePath = value; RaisePropertyChanged("DriversSourcePath"); } }

        /// <summary>
        /// The account OsdHandler signs in to the server with.
        /// </summary>
        [Required]
        public string UserName { get { return userName; } set { userName = value; RaisePropertyChanged("UserName"); ValidateProperty(value); } }

        public string ProgressMessage { get { return progressMessage; } set { progressMessage = value; RaisePropertyChanged("ProgressMessage"); } }

        public ICommand CreateCommand { get { return createCommand; } }
        public ICommand CancelCommand { get { return cancelCommand; } }

        /// <summary>
        /// A non-empty output folder is emptied only when the user agrees; a drivers folder must exist.
        /// </summary>
        async Task CreateExecute(ICreateActions actions)
        {
            if (!bootImageService.IsDirectoryEmpty(OutputPath))
            {
                if (!messageService.DeleteExistingFiles(OutputPath))
                {
                    return;
                }
                try
                {
                    // Deletes the folder itself with all its contents; an IOException, for example
                    // from a file in use, aborts the creation after a message.
                    Directory.Delete(OutputPath, true);
                }
                catch (IOException)
                {
                    messageService.DirectoryIsNotEmpty(OutputPath);
                    return;
                }
            }
            // A null or empty path skips the check.
            if (!string.IsNullOrEmpty(DriversSourcePath) && !bootImageService.DirectoryExists(DriversSourcePath))
            {
                messageService.DirectoryDoesNotExist(DriversSourcePath);
                return;
            }

            ApplicationConfiguration configuration = configurationService.ApplicationConfiguration;
            cancellation = new CancellationTokenSource();
            // The password is read from the view only now, as the service call starts.
            await bootImageService.CreateBootImage(new BootImageCreationAttributes
            {
                AdkInstallationPath = configuration.AdkInstallationPath,
                AdditionalToolsPath = configuration.AdditionalToolsPath,
                OsdHandlerPath = configuration.OsdHandlerPath,
                ManagementServer = configuration.ManagementServer,
                PxeFilesPath = configuration.PxeFilesPath,
                WinPEBackgroundImagePath = configuration.WinPEBackgroundImagePath,
                Architecture = Architecture,
                KeyboardLayoutID = KeyboardLayoutID,
                DriversSourcePath = DriversSourcePath,
                OutputPath = OutputPath,
                UserName = UserName,
                SecurePassword = actions.GetSecurePassword()
            }, cancellation.Token);
        }

        void BootImageService_BootImageTaskCompleted(object sender, TaskCompletedEventArgs e)
        {
            // Uses IsValid rather than true, so creation is re-enabled only if the inputs still
            // pass validation.
            CanCreate = IsValid;
            CanCancel = false;
            FormIsEnabled = true;
            // On failure, both the error message and the error reason from the event arguments are
            // shown.
            ProgressMessage = e.Success ? "Boot image was created successfully." : $"Boot image creation failed. Error message: {e.ErrorMessage} Error reason: {e.ErrorReason}";
        }

        public bool CanCreate
        {
            get { return canCreate; }
            // Raises CanExecuteChanged rather than PropertyChanged, and ?. covers calls made
            // before the command exists.
            set { canCreate = value; createCommand?.RaiseCanExecuteChanged(); }
        }

        public bool CanCancel
        {
            get { return canCancel; }
            set { canCancel = value; cancelCommand?.RaiseCanExecuteChanged(); }
        }

        public bool FormIsEnabled
        {
            get { return formIsEnabled; }
            // Raises PropertyChanged so the bound form controls follow it.
            set { formIsEnabled = value; RaisePropertyChanged("FormIsEnabled"); }
        }
    }
}
