using Velvenor.NetCim6.BootImage.BootImageTool.Model;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Velvenor.NetCim6.BootImage.BootImageTool.Service
{
    /// <summary>
    /// Start, progress and completion are reported through events as well as through the returned
    /// Task. Attach handlers before calling CreateBootImage, since an event raised during the call
    /// reaches only handlers already attached. Cancellation goes through the token.
    /// </summary>
    public interface IBootImageService
    {
        /// <summary>
        /// Task progress event.
        /// </summary>
        event EventHandler<TaskProgressEventArgs> BootImageTaskProgress;

        /// <summary>
        /// Started event.
        /// </summary>
        event EventHandler<EventArgs> BootImageTaskStarted;

        /// <summary>
        /// Completed event.
        /// </summary>
        event EventHandler<TaskCompletedEventArgs> BootImageTaskCompleted;

        /// <summary>
        /// Determines if the directory is empty.
        /// </summary>
        /// <param name="path">Directory path to check.</param>
        /// <returns>True if is empty, otherwise false.</returns>
        bool IsDirectoryEmpty(string path);

        /// <summary>
        /// Determines if directory exists.
        /// </summary>
        /// <param name="path">Directory path to check.</param>
        /// <returns>True if exists, otherwise false.</returns>
        bool DirectoryExists(string path);

        /// <summary>
        /// Generates boot image.
        /// </summary>
        /// <param name="attributes">Creation attributes.</param>
        /// <param name="cancelletionToken">Cancellation token.</param>
        /// <returns>Task.</returns>
        Task CreateBootImage(BootImageCreationAttributes attributes, CancellationToken cancelletionToken);
    }
}
