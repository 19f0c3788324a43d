/*
 * Creates the component selection page and binds it to a ComponentSelectionViewModel resolved
 * through the service locator, so the XAML bindings read that model.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Helpers;
using CommonServiceLocator;
using Velvenor.NetCim6.Setup.UI.ViewModel;

namespace Velvenor.NetCim6.Setup.UI.View
{
    /// <summary>
    /// Interaction logic for ComponentSelectionView.xaml
    /// </summary>
    public partial class ComponentSelectionView : Page
    {
        public ComponentSelectionView()
        {
            InitializeComponent();
            DataContext = ServiceLocator.Current.GetInstance<ComponentSelectionViewModel>();
        }
    }
}
