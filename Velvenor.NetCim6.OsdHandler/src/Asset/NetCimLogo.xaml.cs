/*
 * Code-behind for a XAML user control with no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Velvenor.NetCim6.OsdHandler.Asset
{
    /// <summary>
    /// NetCimLogo.xaml 的互動邏輯
    /// </summary>
    public partial class NetCimLogo : UserControl
    {
        public NetCimLogo()
        {
            // Builds the element tree from the XAML; without it the control shows nothing.
            InitializeComponent();
        }
    }
}
