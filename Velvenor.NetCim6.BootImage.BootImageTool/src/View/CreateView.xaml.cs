using System.Security;
using System.Windows.Controls;
using Velvenor.NetCim6.BootImage.BootImageTool.ViewModel;

namespace Velvenor.NetCim6.BootImage.BootImageTool.View
{
    /// <summary>
    /// The create page: hands the password box's content to the view model as a SecureString.
    /// </summary>
    public partial class CreateView : Page, ICreateActions
    {
        public CreateView()
        {
            InitializeComponent();
        }

        public SecureString GetSecurePassword()
        {
            return passwordBox.SecurePassword;
        }
    }
}
