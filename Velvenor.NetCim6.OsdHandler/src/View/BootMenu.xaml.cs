/*
 * Code-behind for the boot menu view; its constructor only builds the content defined in the XAML
 * markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Velvenor.NetCim6.OsdHandler.Model;
using Velvenor.NetCim6.OsdHandler.Service;
using Velvenor.NetCim6.OsdHandler.ViewModel;
using CommonServiceLocator;

namespace Velvenor.NetCim6.OsdHandler.View
{
    /// <summary>
    /// Interaction logic for BootMenu.xaml
    /// </summary>
    public partial class BootMenu      
    {
        public BootMenu()
        {
            InitializeComponent();
        }
    }
}
