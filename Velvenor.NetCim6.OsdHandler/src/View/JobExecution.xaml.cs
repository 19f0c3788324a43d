using System.Windows.Controls;

namespace Velvenor.NetCim6.OsdHandler.View
{
    /// <summary>
    /// The running job's activities with their state and progress (JobExecutionViewModel).
    /// </summary>
    public partial class JobExecution : Page
    {
        public JobExecution()
        {
            InitializeComponent();
        }
    }
}
