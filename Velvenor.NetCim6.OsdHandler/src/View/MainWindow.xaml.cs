/*
 * Code-behind for the NetCimLogon WPF page; its constructor only builds the markup-defined content
 * through InitializeComponent and keeps no state or handlers of its own.
 */
using System.Windows;
using System.Windows.Controls;
using log4net;
using CommonServiceLocator;
using Velvenor.NetCim6.OsdHandler.Core;
using Velvenor.NetCim6.OsdHandler.ViewModel;
using Velvenor.NetCim6.OsdHandler.Model;
using System.Windows.Threading;

namespace Velvenor.NetCim6.OsdHandler.View
{
    /// <summary>
    /// Interaction logic for NetCimLogon.xaml
    /// </summary>
    public partial class NetCimLogon : Page
    {
        public NetCimLogon()
        {
            InitializeComponent();
        }
    }
}
