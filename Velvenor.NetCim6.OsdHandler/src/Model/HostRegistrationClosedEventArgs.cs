/*
 * Event data reporting whether the host was registered before closing.
 */
using System;
using Velvenor.NetCim6.OsdHandler.Core;

namespace Velvenor.NetCim6.OsdHandler.Model
{
    public class HostRegistrationClosedEventArgs : EventArgs
    {
        public bool HostWasRegistered { get; set; }
    }
}
