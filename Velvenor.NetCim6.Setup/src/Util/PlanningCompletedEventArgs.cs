/*
 * Event data carrying the integer error code with which planning finished.
 */
using System;

namespace Velvenor.NetCim6.Setup.Util
{
    public class PlanningCompletedEventArgs : EventArgs
    {
        public int ErrorCode { get; set; }
    }
}
