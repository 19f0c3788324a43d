/*
 * Creates the plan page and binds it to a PlanViewModel resolved through the service locator for
 * its XAML bindings.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Helpers;
using CommonServiceLocator;
using Velvenor.NetCim6.Setup.UI.ViewModel;

namespace Velvenor.NetCim6.Setup.UI.View
{
    /// <summary>
    /// Interaction logic for PlanView.xaml
    /// </summary>
    public partial class PlanView : Page
    {
        public PlanView()
        {
            InitializeComponent();
            DataContext = ServiceLocator.Current.GetInstance<PlanViewModel>();
        }
    }
}
