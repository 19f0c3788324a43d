using System;
using System.Diagnostics;
using System.Windows.Input;
using Velvenor.NetCim6.OsdHandler.Model;

namespace Velvenor.NetCim6.OsdHandler.Util
{
    /// <summary>
    /// Debug mode: F8, pressed anywhere, opens a command console (cmd.exe) on the host, one at a time. Started is
    /// raised when the console opens and Closed when it ends, so the runtime can wait for it before the handler
    /// exits and the host restarts.
    /// </summary>
    public class DebugModeHandler
    {
        private readonly KeyboardListener keyboardListener;
        private Process console;

        public event EventHandler<DebugHandlerEventArgs> DebugHandlerStarted;
        public event EventHandler<DebugHandlerEventArgs> DebugHandlerClosed;

        public DebugModeHandler()
        {
            keyboardListener = new KeyboardListener();
            keyboardListener.KeyDown += KeyboardListener_KeyDown;
        }

        private void KeyboardListener_KeyDown(object sender, RawKeyEventArgs args)
        {
            if (args.Key != Key.F8 || console != null)
            {
                return;
            }

            console = new Process { StartInfo = new ProcessStartInfo("cmd.exe"), EnableRaisingEvents = true };
            console.Exited += Console_Exited;
            console.Start();
            DebugHandlerStarted?.Invoke(this, new DebugHandlerEventArgs { IsActive = true });
        }

        private void Console_Exited(object sender, EventArgs e)
        {
            console.Dispose();
            console = null;
            DebugHandlerClosed?.Invoke(this, new DebugHandlerEventArgs { IsActive = false });
        }
    }
}
