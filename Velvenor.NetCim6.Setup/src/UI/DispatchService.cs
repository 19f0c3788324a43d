/*
 * Runs an action on a WPF dispatcher's thread, calling it directly when already there and
 * otherwise marshalling it synchronously.
 */
using System;
using System.Windows.Threading;

namespace Velvenor.NetCim6.Setup.UI {
    public static class DispatchService {

        public static void Invoke(System.Action action, Dispatcher dispatchObject = null) {
            // With no dispatcher given, the calling thread's own dispatcher is used, so the action
            // runs inline.
            if (dispatchObject == null)
                dispatchObject = Dispatcher.CurrentDispatcher;

            if (dispatchObject == null || dispatchObject.CheckAccess())
                action();
            else
                dispatchObject.Invoke(action);
        }
    }
}
