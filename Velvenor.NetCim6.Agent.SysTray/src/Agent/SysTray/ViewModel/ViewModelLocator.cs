/*
 * Makes MvvmLight's SimpleIoc the global service locator, registers the agent client and popup
 * view model, and exposes the popup for binding.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Velvenor.NetCim6.Agent.SysTray.Service;

namespace Velvenor.NetCim6.Agent.SysTray.ViewModel
{
    public class ViewModelLocator
    {
        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator()
        {
            // Must run before any GetInstance call, including those inside PopupViewModel.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            SimpleIoc.Default.Register<INetCimAgentClient, NetCimAgentClient>();
            SimpleIoc.Default.Register<PopupViewModel>();
        }

        public PopupViewModel Popup
        {
            get
            {
                return ServiceLocator.Current.GetInstance<PopupViewModel>();
            }
        }
    }
}
