using System.Windows;
using H.NotifyIcon;

namespace Velvenor.NetCim6.Agent.SysTray
{
    /// <summary>
    /// The tray app has no main window: it shows the tray icon from the resources until its menu exits.
    /// </summary>
    public partial class App : Application
    {
        private TaskbarIcon notifyIcon;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            notifyIcon = (TaskbarIcon)FindResource("NotifyIcon");
            notifyIcon.ForceCreate();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            notifyIcon?.Dispose();
            base.OnExit(e);
        }
    }
}
