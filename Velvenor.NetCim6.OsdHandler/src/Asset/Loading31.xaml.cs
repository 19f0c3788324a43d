/*
 * Code-behind for a XAML user control; all of its content is defined in the markup.
 */
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Velvenor.NetCim6.OsdHandler.Asset
{
    /// <summary>
    /// Loading31.xaml 的互動邏輯
    /// </summary>
    public partial class Loading31 : UserControl
    {
        public Loading31()
        {
            InitializeComponent();
        }
    }
}
