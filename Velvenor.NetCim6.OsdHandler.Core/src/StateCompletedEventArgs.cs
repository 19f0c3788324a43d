using System;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Event data naming the state that has just finished.
    /// </summary>
    public class StateCompletedEventArgs : EventArgs
    {
        public AbstractState State { get; set; }
    }
}
