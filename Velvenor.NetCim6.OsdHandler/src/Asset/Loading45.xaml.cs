/*
 * Code-behind for a XAML user control whose constructor does nothing but load its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Velvenor.NetCim6.OsdHandler.Asset
{
    /// <summary>
    /// Loading45.xaml 的互動邏輯
    /// </summary>
    public partial class Loading45 : UserControl
    {
        public Loading45()
        {
            InitializeComponent();
        }
    }
}
