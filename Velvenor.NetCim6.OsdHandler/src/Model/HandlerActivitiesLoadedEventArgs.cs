/*
 * Event data pairing a job name with the list of handler activities loaded for that job.
 */
using System;
using System.Collections.Generic;
using Velvenor.NetCim6.OsdHandler.Core;

namespace Velvenor.NetCim6.OsdHandler.Model
{
    public class HandlerActivitiesLoadedEventArgs : EventArgs
    {
        public List<HandlerActivity> Activities { get; set; }
        public string JobName { get; set; }
    }
}
