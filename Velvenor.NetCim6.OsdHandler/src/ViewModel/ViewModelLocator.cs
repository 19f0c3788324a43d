/*
 * Makes SimpleIoc.Default the container behind ServiceLocator.Current and fills it in the
 * constructor with the view models and the service interfaces mapped to their implementations.
 * Every property then resolves its view model through ServiceLocator, so bindings and code that
 * calls ServiceLocator directly get the same instance, as MainViewModel does when it reads
 * CurrentPage from the locator. A ViewModelLocator must therefore be constructed before any
 * ServiceLocator.Current call.
 */
using Velvenor.NetCim6.OsdHandler.Model;
using Velvenor.NetCim6.OsdHandler.Service;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;

namespace Velvenor.NetCim6.OsdHandler.ViewModel
{

    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator()
        {
            // Sets the provider first, so ServiceLocator.Current resolves from the container these
            // registrations fill.
            CommonServiceLocator.ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // Registering a concrete type defers its construction to the first GetInstance, so
            // MainViewModel's clock timer starts only once the Main property or another lookup
            // first asks for it.
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<BootMenuViewModel>();
            SimpleIoc.Default.Register<NetCimLogonViewModel>();
            SimpleIoc.Default.Register<HostRegistrationViewModel>();
            SimpleIoc.Default.Register<ConfirmRecoveryViewModel>();
            SimpleIoc.Default.Register<BootMenuMainViewModel>();
            SimpleIoc.Default.Register<JobExecutionViewModel>();
            SimpleIoc.Default.Register<HostRegistrationMainViewModel>();
            // Callers look services up by interface, so changing the implementation type here
            // changes what every caller of GetService for that interface receives.
            SimpleIoc.Default.Register<IHostRegistrationService, HostRegistrationService>();
            SimpleIoc.Default.Register<INetCimClientService, NetCimClientService>();
            SimpleIoc.Default.Register<IMessageService, MessageService>();
            SimpleIoc.Default.Register<IOsdHandlerService, OsdHandlerService>();
            SimpleIoc.Default.Register<IViewService, ViewService>();
            SimpleIoc.Default.Register<IBootMenuService, BootMenuService>();
            SimpleIoc.Default.Register<IJobExecutionService, JobExecutionService>();
            SimpleIoc.Default.Register<IStatusService, StatusService>();
            SimpleIoc.Default.Register<IRuntimeService, RuntimeService>();
        }

        /// <summary>
        /// Read by XAML bindings; each get asks the container again instead of caching, but without
        /// a key the container returns its single default instance.
        /// </summary>
        public MainViewModel Main
        {
            get
            {
                return (ServiceLocator.Current.GetInstance<MainViewModel>());
            }
        }

        public JobExecutionViewModel JobExecution
        {
            get
            {
                return (ServiceLocator.Current.GetInstance<JobExecutionViewModel>());
            }
        }

        public BootMenuMainViewModel BootMenuMain
        {
            get
            {
                return (ServiceLocator.Current.GetInstance<BootMenuMainViewModel>());
            }
        }

        public NetCimLogonViewModel NetCimLogon
        {
            get
            {
                return (ServiceLocator.Current.GetInstance<NetCimLogonViewModel>());
            }
        }

        public HostRegistrationMainViewModel HostRegistrationMain
        {
            get
            {
                return (ServiceLocator.Current.GetInstance<HostRegistrationMainViewModel>());
            }
        }

        public BootMenuViewModel BootMenu
        {
            get
            {
                return ServiceLocator.Current.GetInstance<BootMenuViewModel>();
            }
        }

        public HostRegistrationViewModel HostRegistration
        {
            get
            {
                return ServiceLocator.Current.GetInstance<HostRegistrationViewModel>();
            }
        }

        public ConfirmRecoveryViewModel ConfirmRecovery
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ConfirmRecoveryViewModel>();
            }
        }

        /// <summary>
        /// Has no body, so calling it releases nothing registered above.
        /// </summary>
        public static void Cleanup()
        {
        }
    }
}
