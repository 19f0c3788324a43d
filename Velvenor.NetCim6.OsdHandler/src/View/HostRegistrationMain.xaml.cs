using System.Windows.Controls;

namespace Velvenor.NetCim6.OsdHandler.View
{
    /// <summary>
    /// Frame of the logon and host registration pages (HostRegistrationMainViewModel).
    /// </summary>
    public partial class HostRegistrationMain : Page
    {
        public HostRegistrationMain()
        {
            InitializeComponent();
        }
    }
}
