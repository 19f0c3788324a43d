using Velvenor.NetCim6.BootImage.BootImageTool.Image;
using Velvenor.NetCim6.BootImage.BootImageTool.Model;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Velvenor.NetCim6.BootImage.BootImageTool.Service
{
    /// <summary>
    /// Implementation of IBootImageService.
    /// </summary>
    public class BootImageService : IBootImageService
    {
        #region event declarations
        public event EventHandler<TaskProgressEventArgs> BootImageTaskProgress;
        public event EventHandler<EventArgs> BootImageTaskStarted;
        public event EventHandler<TaskCompletedEventArgs> BootImageTaskCompleted;
        #endregion

        #region service methods
        /// <summary>
        /// Check whether a directory is empty or not.
        /// </summary>
        /// <param name="path">Path of the directory to check</param>
        /// <returns>true if empty, else false</returns>
        public bool IsDirectoryEmpty(string path)
        {
            // A directory that does not exist counts as empty.
            bool isDirectoryEmpty = true;
            if (Directory.Exists(path))
            {
                try
                {
                    // Enumerates the whole tree recursively. Any exception, such as denied access,
                    // makes the directory count as non-empty.
                    isDirectoryEmpty = Directory.EnumerateFileSystemEntries(path, "*", SearchOption.AllDirectories).Count() == 0;
                }
                catch
                {
                    isDirectoryEmpty = false;
                }
            }
            return isDirectoryEmpty;
        }

        /// <summary>
        /// Uses Directory.Exists.
        /// </summary>
        /// <param name="path">Path to check.</param>
        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// Creates a boot image. Triggers the Image Management library classes and methods to do all the required work.
        /// </summary>
        /// <param name="attributes">Attributes to use.</param>
        /// <param name="cancelletionToken">Cancellation token.</param>
        public async Task CreateBootImage(BootImageCreationAttributes attributes, CancellationToken cancelletionToken)
        {
            // Raised synchronously before any work begins, on the caller's thread.
            OnBootImageTaskStarted();
            ImageManagement imgMgmt = new ImageManagement(cancelletionToken);
            imgMgmt.Progress += ImgMgmt_Progress;
            try
            {
                // create working copy
                BootImageWorkingCopyAttributes workingCopyAttributes = await imgMgmt.CreateWorkingCopyAsync(attributes.AdkInstallationPath, attributes.PxeFilesPath, attributes.OutputPath, attributes.Architecture);

                // Cancellation is checked only between the two steps. If it is set here, servicing
                // is skipped and completion is raised with success = false.
                if (!cancelletionToken.IsCancellationRequested)
                { 
                    // service boot image
                    await imgMgmt.ServiceImageAsync(workingCopyAttributes.WimFilePath, workingCopyAttributes.MountPath, 1, attributes.KeyboardLayoutID, workingCopyAttributes.PackagePath, attributes.DriversSourcePath, attributes.OsdHandlerPath, attributes.AdditionalToolsPath, attributes.WinPEBackgroundImagePath, attributes.UserName, attributes.SecurePassword, attributes.ManagementServer, attributes.Architecture);
                    OnBootImageTaskCompleted(true);
                }
                else
                {
                    OnBootImageTaskCompleted(false, "The operation was cancelled before the image was serviced.", "Cancelled.");
                }
            }
            catch (Exception ex)
            {
                // Every exception becomes a failure report with a fixed reason and is not
                // rethrown, so an awaiting caller never sees it.
                OnBootImageTaskCompleted(false, ex.Message, "Unexpected error.");
            }
        }

        /// <summary>
        /// Handles the progress event from the Image Management library.
        /// Bubbles up the event to the IBootImageService event.
        /// </summary>
        /// <param name="sender">Instance where event came from.</param>
        /// <param name="percentComplete">Percentage complete.</param>
        /// <param name="message">Additional information message.</param>
        private void ImgMgmt_Progress(object sender, int percentComplete, string message)
        {
            // Forwarded on whatever thread the library raises Progress.
            OnBootImageTaskProgress(percentComplete, message);
        }
        #endregion

        #region event invocation methods
        private void OnBootImageTaskProgress(int percentComplete, string message)
        {
            // The local copy keeps an unsubscribe between the null check and the call from causing
            // a NullReferenceException.
            EventHandler<TaskProgressEventArgs> handler = BootImageTaskProgress;
            if (handler != null)
            {
                TaskProgressEventArgs args = new TaskProgressEventArgs { PercentComplete = percentComplete, Message = message };
                handler(this, args);
            }
        }

        private void OnBootImageTaskStarted()
        {
            EventHandler<EventArgs> handler = BootImageTaskStarted;
            if (handler != null)
            {
                // Passes null rather than EventArgs.Empty, so handlers must not dereference e.
                handler(this, null);
            }
        }

        /// <summary>
        /// On success both error fields stay null.
        /// </summary>
        private void OnBootImageTaskCompleted(bool success, string errorMessage = null, string errorReason = null)
        {
            EventHandler<TaskCompletedEventArgs> handler = BootImageTaskCompleted;
            if (handler != null)
            {
                TaskCompletedEventArgs args = new TaskCompletedEventArgs { Success = success, ErrorMessage = errorMessage, ErrorReason = errorReason };
                handler(this, args);
            }
        }
        #endregion
    }
}
