/*
 * Task queue contract that registers tasks, hands out the next one, records whether each completed
 * successfully, and serializes itself to a stream.
 */
using System.IO;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    public interface ITaskQueue : ITaskQueueReader
    {
        bool HasTasksToExecute { get; }

        void RegisterTask(params AbstractTask[] tasks);

        AbstractTask NextTask();

        void CompleteTask(AbstractTask task, bool success);

        void Serialize(Stream stream);
    }
}
