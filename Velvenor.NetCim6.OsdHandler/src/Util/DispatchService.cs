using System;
using System.Windows;

namespace Velvenor.NetCim6.OsdHandler.Util
{
    /// <summary>
    /// Runs view work on the application's UI thread: at once when called there, else blocking until that thread
    /// has run it. The handler's events arrive on a worker thread.
    /// </summary>
    public static class DispatchService
    {
        public static void Invoke(Action action)
        {
            var dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }
    }
}
