/*
 * Creates the virtual OS tool page and binds it to a VirtualOSToolViewModel resolved through the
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
    /// Interaction logic for VirtualOSToolView.xaml
    /// </summary>
    public partial class VirtualOSToolView : Page
    {
        public VirtualOSToolView()
        {
            InitializeComponent();
            DataContext = ServiceLocator.Current.GetInstance<VirtualOSToolViewModel>();
        }
    }
}
