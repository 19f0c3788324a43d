/*
 * Creates the welcome page, binds it to a WelcomeViewModel from the service locator, and shows
 * that model's requirements document in the Requirements control.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Helpers;
using CommonServiceLocator;
using Velvenor.NetCim6.Setup.UI.ViewModel;

namespace Velvenor.NetCim6.Setup.UI.View
{
    /// <summary>
    /// Interaction logic for WelcomeView.xaml
    /// </summary>
    public partial class WelcomeView : Page
    {
        public WelcomeView()
        {
            InitializeComponent();
            DataContext = ServiceLocator.Current.GetInstance<WelcomeViewModel>();

            // Runs after InitializeComponent creates the named control, and the cast depends on
            // DataContext being a WelcomeViewModel.
            Requirements.Document = ((WelcomeViewModel)DataContext).Requirements;
        }
    }
}
