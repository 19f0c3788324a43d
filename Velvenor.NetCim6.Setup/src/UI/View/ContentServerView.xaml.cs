/*
 * Creates the content-server page and binds it to a ContentServerViewModel resolved through the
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
    /// Interaction logic for ContentServerView.xaml
    /// </summary>
    public partial class ContentServerView : Page
    {
        public ContentServerView()
        {
            InitializeComponent();
            DataContext = ServiceLocator.Current.GetInstance<ContentServerViewModel>();
        }
    }
}
