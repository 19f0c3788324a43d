/*
 * Creates the boot-image tool page and binds it to a BootImageToolViewModel resolved through the
 * service locator, which the XAML bindings then read.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Helpers;
using CommonServiceLocator;
using Velvenor.NetCim6.Setup.UI.ViewModel;

namespace Velvenor.NetCim6.Setup.UI.View
{
    /// <summary>
    /// Interaction logic for BootImageToolView.xaml
    /// </summary>
    public partial class BootImageToolView : Page
    {
        public BootImageToolView()
        {
            InitializeComponent();
            DataContext = ServiceLocator.Current.GetInstance<BootImageToolViewModel>();
        }
    }
}
