/*
 * Wires the setup view models into MVVM Light's SimpleIoc container and exposes each one as a
 * property. The constructor must run first: it points ServiceLocator at SimpleIoc.Default and
 * registers every view model plus the configuration service. Each property then asks
 * ServiceLocator.Current for its type. The container, not this class, owns the instances.
 */
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using Velvenor.NetCim6.Setup.UI.Service;

namespace Velvenor.NetCim6.Setup.UI.ViewModel
{
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            // Must precede any property access; without a provider, ServiceLocator.Current has
            // nothing to resolve from.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            // Registration only records the type. Instances are built lazily on the first
            // GetInstance, so this order does not set construction order.
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<SharedSettingsViewModel>();
            SimpleIoc.Default.Register<ComponentSelectionViewModel>();
            SimpleIoc.Default.Register<LicenseViewModel>();
            SimpleIoc.Default.Register<PlanViewModel>();
            SimpleIoc.Default.Register<ApplyViewModel>();
            SimpleIoc.Default.Register<ContentServerViewModel>();
            SimpleIoc.Default.Register<PxeServerViewModel>();
            SimpleIoc.Default.Register<ServerViewModel>();
            SimpleIoc.Default.Register<WebConsoleViewModel>();
            SimpleIoc.Default.Register<BootImageToolViewModel>();
            SimpleIoc.Default.Register<VirtualOSToolViewModel>();
            SimpleIoc.Default.Register<WelcomeViewModel>();
            SimpleIoc.Default.Register<AgentBinariesViewModel>();
            // Maps the interface to its class so SimpleIoc can supply SetupConfigurationService to
            // any registered view model whose constructor asks for ISetupConfigurationService.
            SimpleIoc.Default.Register<ISetupConfigurationService, SetupConfigurationService>();
        }

        public WelcomeViewModel Welcome
        {
            get
            {
                // Returns the container's default instance, so repeated reads give the same object
                // and values set through one read show in the next. The first read runs
                // WelcomeViewModel's constructor, which loads the requirements document.
                return ServiceLocator.Current.GetInstance<WelcomeViewModel>();
            }
        }

        public MainViewModel Main
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        public AgentBinariesViewModel AgentBinaries
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AgentBinariesViewModel>();
            }
        }

        public SharedSettingsViewModel SharedSettings
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SharedSettingsViewModel>();
            }
        }
               
        public ComponentSelectionViewModel ComponentSelection
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ComponentSelectionViewModel>();
            }
        }

        public LicenseViewModel License
        {
            get
            {
                return ServiceLocator.Current.GetInstance<LicenseViewModel>();
            }
        }

        
        public PlanViewModel Plan
        {
            get
            {
                return ServiceLocator.Current.GetInstance<PlanViewModel>();
            }
        }

        public ApplyViewModel Apply
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ApplyViewModel>();
            }
        }

        public ContentServerViewModel ContentServer
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ContentServerViewModel>();
            }
        }

        public PxeServerViewModel PxeServer
        {
            get
            {
                return ServiceLocator.Current.GetInstance<PxeServerViewModel>();
            }
        }

        public ServerViewModel Server
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ServerViewModel>();
            }
        }

        public WebConsoleViewModel WebConsole
        {
            get
            {
                return ServiceLocator.Current.GetInstance<WebConsoleViewModel>();
            }
        }

        public BootImageToolViewModel BootImageTool
        {
            get
            {
                return ServiceLocator.Current.GetInstance<BootImageToolViewModel>();
            }
        }

        public VirtualOSToolViewModel VirtualOSTool
        {
            get
            {
                return ServiceLocator.Current.GetInstance<VirtualOSToolViewModel>();
            }
        }

        public static void Cleanup()
        {

        }
    }
}
