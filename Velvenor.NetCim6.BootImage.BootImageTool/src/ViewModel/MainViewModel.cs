using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Velvenor.NetCim6.BootImage.BootImageTool.Model;
using Velvenor.NetCim6.BootImage.BootImageTool.Service;

namespace Velvenor.NetCim6.BootImage.BootImageTool.ViewModel
{
    /// <summary>
    /// View model of the main window: switches between the create and the upload page, and lets the window
    /// close only while neither a creation nor an upload runs.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        public const int CreatePage = 0;
        public const int UploadPage = 1;

        bool canClose = true;

        public MainViewModel()
        {
            var bootImageService = CommonServiceLocator.ServiceLocator.Current.GetService(typeof(IBootImageService)) as IBootImageService;
            var uploadService = CommonServiceLocator.ServiceLocator.Current.GetService(typeof(IUploadService)) as IUploadService;
            bootImageService.BootImageTaskStarted += (sender, e) => CanClose = false;
            bootImageService.BootImageTaskCompleted += (sender, e) => CanClose = true;
            uploadService.UploadTaskStarted += (sender, e) => CanClose = false;
            uploadService.UploadTaskCompleted += (sender, e) => CanClose = true;

            ShowCreateCommand = new RelayCommand<IMainActions>(actions => actions.SetPage(CreatePage), actions => CanClose);
            ShowUploadCommand = new RelayCommand<IMainActions>(actions => actions.SetPage(UploadPage), actions => CanClose);
        }

        public RelayCommand<IMainActions> ShowCreateCommand { get; }
        public RelayCommand<IMainActions> ShowUploadCommand { get; }

        /// <summary>
        /// Bound to the window's CancelCloseWindowBehavior; the pages can't be switched while it is false.
        /// </summary>
        public bool CanClose
        {
            get { return canClose; }
            set
            {
                canClose = value;
                RaisePropertyChanged("CanClose");
                ShowCreateCommand.RaiseCanExecuteChanged();
                ShowUploadCommand.RaiseCanExecuteChanged();
            }
        }
    }
}
