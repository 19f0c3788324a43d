using System.Windows.Controls;

namespace Velvenor.NetCim6.OsdHandler.View
{
    /// <summary>
    /// Shown while the handler works without a page of its own.
    /// </summary>
    public partial class Loading : Page
    {
        public Loading()
        {
            InitializeComponent();
        }
    }
}
