using System;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Failure details passed along to ClosingState and ClosedState; Exception may be null.
    /// </summary>
    public class Error
    {
        public String Message { get; set; }

        public Exception Exception { get; set; }
    }
}
