/*
 * Uploads a boot image from a source path as a Task and reports through three events for start,
 * progress and completion, with a separate check for whether a default boot image exists.
 */
using System;
using System.Threading.Tasks;
using Velvenor.NetCim6.BootImage.BootImageTool.Model;

namespace Velvenor.NetCim6.BootImage.BootImageTool.Service {
    public interface IUploadService {
        event EventHandler<TaskProgressEventArgs> UploadTaskProgress;
        event EventHandler<EventArgs> UploadTaskStarted;
        event EventHandler<TaskCompletedEventArgs> UploadTaskCompleted;
        Task UploadBootImage(string sourcePath);
        bool DefaultBootImageExists();
    }
}
