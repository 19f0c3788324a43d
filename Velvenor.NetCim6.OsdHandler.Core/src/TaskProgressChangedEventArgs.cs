/*
 * Carries one progress update for a task: the step number and total steps, a percentage, a message
 * and an optional string map of extra values.
 */
using System;
using System.Collections.Generic;
using Velvenor.NetCim6.OsdHandler.Core;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    public class TaskProgressChangedEventArgs : EventArgs
    {
        public AbstractTask Task { get; set; }
        public int TaskStepNumber { get; set; }
        public int TotalTaskSteps { get; set; }
        public int Percentage { get; set; }
        public string Message { get; set; }
        public IDictionary<string, string> ExtendedValues { get; set; }
    }
}
