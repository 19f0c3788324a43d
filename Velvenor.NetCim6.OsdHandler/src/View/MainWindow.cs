using System.Windows.Controls;

namespace Velvenor.NetCim6.OsdHandler.View
{
    /// <summary>
    /// The handler's only window: header, the frame showing the current page, and the status footer (MainViewModel).
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
