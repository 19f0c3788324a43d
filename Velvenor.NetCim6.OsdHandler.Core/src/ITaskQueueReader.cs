/*
 * Read-only view that lists task info; the task queue contract extends it.
 */
using System.Collections.Generic;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    public interface ITaskQueueReader
    {
        IEnumerable<TaskInfo> ListTasks();
    }
}
