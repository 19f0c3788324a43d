/*
 * Code-behind for a WPF page that loads its XAML and binds to the AgentBinariesViewModel resolved
 * from the global service locator.
 */
using CommonServiceLocator;
using Velvenor.NetCim6.Setup.UI.ViewModel;
using System.Windows.Controls;

namespace Velvenor.NetCim6.Setup.UI.View
{
    public partial class AgentBinariesView : Page
    {
        public AgentBinariesView()
        {
            InitializeComponent();
            this.DataContext = ServiceLocator.Current.GetInstance<AgentBinariesViewModel>(); //set view model
        }
    }
}
