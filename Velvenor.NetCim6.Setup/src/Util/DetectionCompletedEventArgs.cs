/*
 * Event data carrying the integer error code with which detection finished.
 */
using System;

namespace Velvenor.NetCim6.Setup.Util
{
    public class DetectionCompletedEventArgs : EventArgs
    {
        public int ErrorCode { get; set; }
    }
}
