/*
 * Code-behind for the main WPF window. It loads its XAML and binds to the MainViewModel resolved
 * from the global service locator.
 */
using CommonServiceLocator;
using Velvenor.NetCim6.Setup.UI.ViewModel;
using System.Windows;

namespace Velvenor.NetCim6.Setup.UI.Window
{
    public partial class MainWindow : System.Windows.Window
    {
        public MainWindow()
        {
            InitializeComponent();
            this.DataContext = ServiceLocator.Current.GetInstance<MainViewModel>(); //set view model
        }
    }
}
