using System;
using System.Collections.Generic;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Progress a task reports for one of its steps; RunTaskSequenceState passes it on with the task.
    /// </summary>
    public class ProgressChangedEventArgs : EventArgs
    {
        public int TaskStepNumber { get; set; }
        public int TotalTaskSteps { get; set; }
        public int Percentage { get; set; }
        public string Message { get; set; }
        public IDictionary<string, string> ExtendedValues { get; set; }
    }
}
