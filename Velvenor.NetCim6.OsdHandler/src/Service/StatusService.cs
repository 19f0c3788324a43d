/*
 * Drives the main window's header and footer by writing layout and status properties on the
 * MainViewModel obtained from the service locator. Each method wraps its writes in
 * DispatchService.Invoke and uses fixed heights: header 50 or 0, footer 70 or 0. SetHeader and
 * HideHeader show or hide the header; SetStatus fills and shows the footer message, while
 * HideStatus clears it.
 */
using System.Windows;
using CommonServiceLocator;
using Velvenor.NetCim6.OsdHandler.Util;
using Velvenor.NetCim6.OsdHandler.Model;
using Velvenor.NetCim6.OsdHandler.ViewModel;

namespace Velvenor.NetCim6.OsdHandler.Service
{
    public class StatusService : IStatusService
    {
        #region Constants
        
        private const int FooterVisibleHeight = 70;
        private const int FooterCollapsedHeight = 0;
        private const int HeaderVisibleHeight = 50;
        private const int HeaderCollapsedHeight = 0;
        
        #endregion

        #region Methods

        public void HideHeader()
        { 
            DispatchService.Invoke(() =>
            { 
                // The literal 0 here equals HeaderCollapsedHeight.
                ServiceLocator.Current.GetInstance<MainViewModel>().HeaderHeight = 0;
            });
        }

        public void HideStatus(bool collapseFooter = false)
        {
            
            DispatchService.Invoke(() =>
            { 
                ServiceLocator.Current.GetInstance<MainViewModel>().FooterState = HandlerActivityState.None;
                ServiceLocator.Current.GetInstance<MainViewModel>().FooterStatusMessage = string.Empty;
                // Hiding the status blanks the message and resets the state to None but keeps the
                // footer 70 units high unless collapseFooter is true.
                ServiceLocator.Current.GetInstance<MainViewModel>().FooterHeight = collapseFooter ? FooterCollapsedHeight : FooterVisibleHeight;
                ServiceLocator.Current.GetInstance<MainViewModel>().FooterStatusVisibility = Visibility.Collapsed;
            });
        }

        public void SetStatus(HandlerActivityState state, string message, bool resizable = false, bool showCloseButton = false)
        {
            DispatchService.Invoke(() =>
            { 
                ServiceLocator.Current.GetInstance<MainViewModel>().FooterState = state;
                ServiceLocator.Current.GetInstance<MainViewModel>().FooterStatusMessage = message;
                ServiceLocator.Current.GetInstance<MainViewModel>().FooterHeight = FooterVisibleHeight;
                ServiceLocator.Current.GetInstance<MainViewModel>().FooterStatusVisibility = Visibility.Visible;
                // Hidden, unlike Collapsed, still takes layout space, so a non-resizable footer
                // keeps the splitter's room, while a hidden close button gives its space up.
                ServiceLocator.Current.GetInstance<MainViewModel>().SplitterVisibility = resizable ? Visibility.Visible : Visibility.Hidden;
                ServiceLocator.Current.GetInstance<MainViewModel>().CloseButtonVisibility = showCloseButton ? Visibility.Visible : Visibility.Collapsed;
            });

        }

        public void SetHeader(FirmwareType firmwareType, string hostName)
        {
            DispatchService.Invoke(() =>
            { 
                ServiceLocator.Current.GetInstance<MainViewModel>().FirmwareType = firmwareType;
                ServiceLocator.Current.GetInstance<MainViewModel>().HostName = hostName;
                // Only the header changes here; footer settings are left as they were.
                ServiceLocator.Current.GetInstance<MainViewModel>().HeaderHeight = HeaderVisibleHeight;
            });
        }



        #endregion
    }
}
