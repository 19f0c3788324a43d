/*
 * Creates the PXE server page and binds it to a PxeServerViewModel resolved through the service
 * locator for its XAML bindings.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Helpers;
using CommonServiceLocator;
using Velvenor.NetCim6.Setup.UI.ViewModel;

namespace Velvenor.NetCim6.Setup.UI.View
{
    /// <summary>
    /// Interaction logic for PxeServerView.xaml
    /// </summary>
    public partial class PxeServerView : Page
    {
        public PxeServerView()
        {
            InitializeComponent();
            DataContext = ServiceLocator.Current.GetInstance<PxeServerViewModel>();
        }
    }
}
