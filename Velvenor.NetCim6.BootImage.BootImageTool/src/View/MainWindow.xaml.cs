using System.Windows;
using Velvenor.NetCim6.BootImage.BootImageTool.ViewModel;

namespace Velvenor.NetCim6.BootImage.BootImageTool.View
{
    /// <summary>
    /// The main window: shows the create or the upload page in its frame.
    /// </summary>
    public partial class MainWindow : Window, IMainActions
    {
        readonly CreateView createView = new CreateView();
        readonly UploadView uploadView = new UploadView();

        public MainWindow()
        {
            InitializeComponent();
            SetPage(MainViewModel.CreatePage);
        }

        public void SetPage(int pageID)
        {
            pageFrame.Navigate(pageID == MainViewModel.UploadPage ? (object)uploadView : createView);
        }
    }
}
