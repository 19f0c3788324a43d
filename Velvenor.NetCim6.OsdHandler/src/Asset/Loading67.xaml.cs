/*
 * Partial class paired with XAML markup, which supplies everything this control displays.
 */
using System.Windows;
using System.Windows.Controls;

namespace Velvenor.NetCim6.OsdHandler.Asset
{
    /// <summary>
    /// Loading67.xaml 的互動邏輯
    /// </summary>
    public partial class Loading67 : UserControl
    {
        public Loading67()
        {
            InitializeComponent();
        }
    }
}
