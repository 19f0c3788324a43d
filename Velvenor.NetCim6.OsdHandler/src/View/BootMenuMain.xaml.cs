using System.Windows.Controls;

namespace Velvenor.NetCim6.OsdHandler.View
{
    /// <summary>
    /// Frame of the boot menu and its recovery confirmation (BootMenuMainViewModel).
    /// </summary>
    public partial class BootMenuMain : Page
    {
        public BootMenuMain()
        {
            InitializeComponent();
        }
    }
}
