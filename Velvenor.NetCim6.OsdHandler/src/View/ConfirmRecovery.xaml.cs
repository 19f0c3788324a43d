using System.Windows.Controls;

namespace Velvenor.NetCim6.OsdHandler.View
{
    /// <summary>
    /// Confirms the recovery of one sequence, with the host management password where the host group has one (ConfirmRecoveryViewModel).
    /// </summary>
    public partial class ConfirmRecovery : Page
    {
        public ConfirmRecovery()
        {
            InitializeComponent();
        }
    }
}
