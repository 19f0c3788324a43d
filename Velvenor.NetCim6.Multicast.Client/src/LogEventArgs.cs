/*
 * Event data for one log message and its severity level.
 */
using System;

namespace Velvenor.NetCim6.Multicast.Client
{
    public class LogEventArgs : EventArgs
    {
        public string Message { get; set; }
        public LogLevel Level { get; set; }
    }
}
