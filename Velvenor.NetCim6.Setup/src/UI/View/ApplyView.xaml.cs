/*
 * Code-behind for the WPF page that loads its XAML and binds to the ApplyViewModel from the global
 * service locator.
 */
using CommonServiceLocator;
using Velvenor.NetCim6.Setup.UI.ViewModel;
using System.Windows.Controls;

namespace Velvenor.NetCim6.Setup.UI.View
{
    public partial class ApplyView : Page
    {
        public ApplyView()
        {
            InitializeComponent();
            this.DataContext = ServiceLocator.Current.GetInstance<ApplyViewModel>(); //set view model
        }
    }
}
