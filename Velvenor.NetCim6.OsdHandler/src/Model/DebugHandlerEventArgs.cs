/*
 * Event data for a debug handler starting or closing, carrying whether debug mode is active;
 * IsActive starts false.
 */
using System;
using Velvenor.NetCim6.OsdHandler.Core;

namespace Velvenor.NetCim6.OsdHandler.Model
{
    public class DebugHandlerEventArgs : EventArgs
    {

        public DebugHandlerEventArgs()
        {
            IsActive = false;
        }

        public bool IsActive { get; set; }
    }
}
