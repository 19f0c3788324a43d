/*
 * Creates the shared settings page and binds it to a SharedSettingsViewModel resolved through the
 * service locator for its XAML bindings.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Helpers;
using CommonServiceLocator;
using Velvenor.NetCim6.Setup.UI.ViewModel;

namespace Velvenor.NetCim6.Setup.UI.View
{
    /// <summary>
    /// Interaction logic for SharedSettingsView.xaml
    /// </summary>
    public partial class SharedSettingsView : Page
    {
        public SharedSettingsView()
        {
            InitializeComponent();
            DataContext = ServiceLocator.Current.GetInstance<SharedSettingsViewModel>();
        }
    }
}
