using System;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Event data naming the state that is about to run.
    /// </summary>
    public class StartStateEventArgs : EventArgs
    {
        public AbstractState State { get; set; }
    }
}
