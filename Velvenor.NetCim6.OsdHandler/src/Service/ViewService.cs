/*
 * Switches the main window's current page between four views: boot menu, loading, job execution
 * and host registration. Each view is built once in the constructor and reused, and each Set
 * method configures header and footer through IStatusService before assigning the page to
 * MainViewModel.CurrentPage inside DispatchService.Invoke.
 */
using System.Windows.Controls;
using CommonServiceLocator;
using Velvenor.NetCim6.OsdHandler.Util;
using Velvenor.NetCim6.OsdHandler.View;
using Velvenor.NetCim6.OsdHandler.ViewModel;
using Velvenor.NetCim6.OsdHandler.Model;

namespace Velvenor.NetCim6.OsdHandler.Service
{
    public class ViewService : IViewService
    {
        private BootMenuMain bootMenuMain;
        private Loading loadingView;
        private JobExecution jobExecutionView;
        private HostRegistrationMain hostRegistrationMain;

        public ViewService()
        {
            // These elements are created on whichever thread constructs the service, and WPF
            // elements can be used only on the thread that created them.
            loadingView = new Loading();
            bootMenuMain = new BootMenuMain();
            jobExecutionView = new JobExecution();
            hostRegistrationMain = new HostRegistrationMain();
        }

        public void SetBootMenuView(string hostName)
        {
            DispatchService.Invoke(() =>
            {
                IStatusService statusService = (IStatusService)ServiceLocator.Current.GetService(typeof(IStatusService));
                // The boot menu is the only view whose header shows a host name; the firmware type
                // here is always Unknown.
                statusService.SetHeader(FirmwareType.Unknown, hostName);
                statusService.HideStatus();
                ServiceLocator.Current.GetInstance<MainViewModel>().CurrentPage = bootMenuMain;
            });
        }

        public void SetLoadingView()
        {
            DispatchService.Invoke(() =>
            {
                IStatusService statusService = (IStatusService)ServiceLocator.Current.GetService(typeof(IStatusService));
                // Loading is the only view that hides the header entirely.
                statusService.HideHeader();
                statusService.HideStatus();
                ServiceLocator.Current.GetInstance<MainViewModel>().CurrentPage = loadingView;
            });
        }

        public void SetJobExecutionView()
        {
            DispatchService.Invoke(() =>
            {
                IStatusService statusService = (IStatusService)ServiceLocator.Current.GetService(typeof(IStatusService));
                statusService.SetHeader(FirmwareType.Unknown, string.Empty);
                // Job execution collapses the footer to height 0, whereas the other views keep its
                // 70-unit space.
                statusService.HideStatus(true);
                ServiceLocator.Current.GetInstance<MainViewModel>().CurrentPage = jobExecutionView;
            });
        }

        public void SetHostRegistrationView()
        {
            DispatchService.Invoke(() =>
            {
                IStatusService statusService = (IStatusService)ServiceLocator.Current.GetService(typeof(IStatusService));
                statusService.SetHeader(FirmwareType.Unknown, string.Empty);
                statusService.HideStatus();
                ServiceLocator.Current.GetInstance<MainViewModel>().CurrentPage = hostRegistrationMain;
            });
        }

    }

}
