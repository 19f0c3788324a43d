/*
 * Event data carrying only the new job state.
 */
using System;
using Velvenor.NetCim6.OsdHandler.Core;

namespace Velvenor.NetCim6.OsdHandler.Model
{
    public class HandlerJobStateChangedEventArgs : EventArgs
    {

        #region Properties

        public JobState JobState { get; set; }

        #endregion

    }
}
