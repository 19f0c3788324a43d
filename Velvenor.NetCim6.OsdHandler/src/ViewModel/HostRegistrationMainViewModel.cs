/*
 * Holds the page shown in the host registration frame and exposes FrameNavigatedCommand. After
 * each navigation, that command removes the frame's newest back entry, so earlier pages cannot be
 * reached through the frame's history. Setting CurrentPage raises change notification for a bound
 * frame.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Velvenor.NetCim6.OsdHandler.Core;
using Velvenor.NetCim6.OsdHandler.Model;

namespace Velvenor.NetCim6.OsdHandler.ViewModel
{
    public class HostRegistrationMainViewModel : ViewModelBase
    {
        private RelayCommand<System.Windows.Navigation.NavigationEventArgs> frameNavigatedCommand;
        private Page currentPage;

        public HostRegistrationMainViewModel()
        {
            frameNavigatedCommand = new RelayCommand<System.Windows.Navigation.NavigationEventArgs>(e => this.FrameNavigated(e));
        }

        public Page CurrentPage
        {
            get { return currentPage; }
            set
            {
                currentPage = value;
                RaisePropertyChanged("CurrentPage");
            }
        }

        public ICommand FrameNavigatedCommand
        {
            get { return frameNavigatedCommand; }
        }


        private void FrameNavigated(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Only a Frame navigator has its back entry removed; any other navigator is ignored.
            var frame = e.Navigator as Frame;
            if (frame != null)
                frame.NavigationService.RemoveBackEntry();
        }
    }
}
