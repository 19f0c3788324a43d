/*
 * Creates the server page and binds it to a ServerViewModel resolved through the service locator,
 * which the XAML bindings then read.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Helpers;
using CommonServiceLocator;
using Velvenor.NetCim6.Setup.UI.ViewModel;

namespace Velvenor.NetCim6.Setup.UI.View
{
    /// <summary>
    /// Interaction logic for ServerView.xaml
    /// </summary>
    public partial class ServerView : Page
    {
        public ServerView()
        {
            InitializeComponent();
            DataContext = ServiceLocator.Current.GetInstance<ServerViewModel>();
        }
    }
}
