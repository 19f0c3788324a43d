using System;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// A queued task and its state; saved with the task queue across reboots.
    /// </summary>
    [Serializable]
    public class TaskInfo
    {
        public AbstractTask Task { get; set; }

        public TaskState State { get; set; }
    }
}
