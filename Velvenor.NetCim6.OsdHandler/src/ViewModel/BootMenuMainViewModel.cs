/*
 * Holds the page shown in the boot menu's frame and a command that runs after each frame
 * navigation. The command removes the frame's newest back entry, so the frame keeps no history to
 * go back through. Setting CurrentPage raises change notification so a bound frame picks up the
 * new page.
 */
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Velvenor.NetCim6.OsdHandler.ViewModel
{
    public class BootMenuMainViewModel : ViewModelBase
    {
        private Page currentPage;
        private RelayCommand<System.Windows.Navigation.NavigationEventArgs> frameNavigatedCommand;

        public BootMenuMainViewModel()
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
            // The as-cast means navigations whose navigator is not a Frame are left untouched.
            var frame = e.Navigator as Frame;
            if (frame != null)
                frame.NavigationService.RemoveBackEntry();
        }
    }
}
