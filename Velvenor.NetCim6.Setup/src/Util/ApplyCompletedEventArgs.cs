/*
 * Event data carrying the integer error code with which applying finished.
 */
using System;

namespace Velvenor.NetCim6.Setup.Util
{
    public class ApplyCompletedEventArgs : EventArgs
    {
        public int ErrorCode { get; set; }
    }
}
