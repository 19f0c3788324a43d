using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Velvenor.NetCim6.BootImage.BootImageTool.Service;

namespace Velvenor.NetCim6.BootImage.BootImageTool.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Registrations go to the static SimpleIoc.Default, shared by every locator instance.
        /// </summary>
        public ViewModelLocator()
        {
            // Must run before anything resolves through ServiceLocator.Current, since the view
            // model constructors call it.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // register 
            SimpleIoc.Default.Register<IConfigurationService, ConfigurationService>();
            SimpleIoc.Default.Register<IBootImageService, BootImageService>();
            SimpleIoc.Default.Register<IUploadService, UploadService>();
            SimpleIoc.Default.Register<IMessageService, MessageService>();

            // Registered without a factory, each view model is created on first GetInstance and
            // then shared.
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<CreateViewModel>();
            SimpleIoc.Default.Register<UploadViewModel>();
        }

        /// <summary>
        /// Gets the Main property.
        /// </summary>
        public MainViewModel Main
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        public CreateViewModel Create
        {
            get
            {
                return ServiceLocator.Current.GetInstance<CreateViewModel>();
            }
        }

        public UploadViewModel Upload
        {
            get
            {
                // Returns the same instance on every access, so all bindings share one state.
                return ServiceLocator.Current.GetInstance<UploadViewModel>();
            }
        }

        /// <summary>
        /// Cleans up all the resources.
        /// </summary>
        public static void Cleanup()
        {
        }
    }
}
