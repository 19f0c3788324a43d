/*
 * Creates the license page, binds it to a LicenseViewModel from the service locator, and shows
 * that model's license document in the page's LicenseAgreement control.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Helpers;
using CommonServiceLocator;
using Velvenor.NetCim6.Setup.UI.ViewModel;

namespace Velvenor.NetCim6.Setup.UI.View
{
    /// <summary>
    /// Interaction logic for LicenseView.xaml
    /// </summary>
    public partial class LicenseView : Page
    {
        public LicenseView()
        {
            InitializeComponent();
            DataContext = ServiceLocator.Current.GetInstance<LicenseViewModel>();

            // Runs after InitializeComponent, which creates the named control, and depends on
            // DataContext being a LicenseViewModel.
            LicenseAgreement.Document = ((LicenseViewModel)DataContext).LicenseAgreement;
        }
    }
}
