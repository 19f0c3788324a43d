using System;
using Velvenor.NetCim6.OsdHandler.Core;

namespace Velvenor.NetCim6.OsdHandler.Model
{
    /// <summary>
    /// Event arguments for HandlerRunCompleted event.
    /// </summary>
    public class HandlerRunCompletedEventArgs: EventArgs
    {
        /// <summary>
        /// Run state.
        /// Returns CompletedSuccess if OSD operations were completed without any errors.
        /// Returns CompletedError if OSD operations failed due to errors.
        /// </summary>
        public HandlerActivityState State { get; set; }

        /// <summary>
        /// Error information for failed operations. Error properties null or empty if no errors occured.
        /// </summary>
        public Error Error { get; set; }

        /// <summary>
        /// Indicates whether handler application should shutdown after completed run.
        /// </summary>
        public bool Shutdown { get; set; }
    }
}
