using System.Windows;
using log4net.Config;

namespace Velvenor.NetCim6.BootImage.BootImageTool
{
    /// <summary>
    /// The boot image tool: its resources hold the ViewModelLocator, and it opens the main window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            XmlConfigurator.Configure();
            base.OnStartup(e);
        }
    }
}
