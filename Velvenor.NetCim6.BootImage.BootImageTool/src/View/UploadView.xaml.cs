/*
 * Code-behind of the upload page; its content comes entirely from its XAML.
 */
using System.Windows.Controls;

namespace Velvenor.NetCim6.BootImage.BootImageTool.View
{
    public partial class UploadView : Page
    {
        public UploadView()
        {
            InitializeComponent();
        }
    }
}
