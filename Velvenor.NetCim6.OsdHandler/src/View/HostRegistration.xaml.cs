using System.Windows.Controls;

namespace Velvenor.NetCim6.OsdHandler.View
{
    /// <summary>
    /// Registers this host with a name, host group and hardware type (HostRegistrationViewModel).
    /// </summary>
    public partial class HostRegistration : Page
    {
        public HostRegistration()
        {
            InitializeComponent();
        }
    }
}
