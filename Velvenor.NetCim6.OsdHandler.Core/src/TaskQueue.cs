using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Tasks in registration order with their states. The whole queue is written to a stream before a
    /// reboot and read back after it, so the pending tasks run on in the next execution context.
    /// </summary>
    [Serializable]
    public class TaskQueue : ITaskQueue
    {
        private readonly List<TaskInfo> tasks = new List<TaskInfo>();

        public bool HasTasksToExecute
        {
            get { return tasks.Any(x => x.State == TaskState.Pending); }
        }

        public void RegisterTask(params AbstractTask[] tasksToRegister)
        {
            tasks.AddRange(tasksToRegister.Select(x => new TaskInfo { Task = x, State = TaskState.Pending }));
        }

        /// <summary>
        /// The first pending task, or null when none is left.
        /// </summary>
        public AbstractTask NextTask()
        {
            return tasks.Where(x => x.State == TaskState.Pending).Select(x => x.Task).FirstOrDefault();
        }

        public void CompleteTask(AbstractTask task, bool success)
        {
            tasks.Single(x => x.Task.ID == task.ID).State = success ? TaskState.Completed : TaskState.Failed;
        }

        public IEnumerable<TaskInfo> ListTasks()
        {
            return tasks.ToList();
        }

        public void Serialize(Stream stream)
        {
            new BinaryFormatter().Serialize(stream, this);
        }

        public static TaskQueue Deserialize(Stream stream)
        {
            return (TaskQueue)new BinaryFormatter().Deserialize(stream);
        }
    }
}
