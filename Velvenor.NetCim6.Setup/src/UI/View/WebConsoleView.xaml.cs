/*
 * Creates the web console page and binds it to a WebConsoleViewModel resolved through the service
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
    /// Interaction logic for WebConsoleView.xaml
    /// </summary>
    public partial class WebConsoleView : Page
    {
        public WebConsoleView()
        {
            InitializeComponent();
            DataContext = ServiceLocator.Current.GetInstance<WebConsoleViewModel>();
        }
    }
}
