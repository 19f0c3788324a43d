/*
 * Uploads a locally built boot image folder to the netCIM server and reports the run through
 * UploadTaskStarted, UploadTaskProgress at 0 and 90 percent, and UploadTaskCompleted. Each public
 * call opens its own NetCimServerProxy and disposes it when done. Whether a default boot image
 * exists decides which package is written and whether a boot image is registered.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Velvenor.NetCim6.BootImage.BootImageTool.Image;
using Velvenor.NetCim6.BootImage.BootImageTool.Model;
using Velvenor.NetCim6.Client;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.BootImageManagement;

namespace Velvenor.NetCim6.BootImage.BootImageTool.Service
{
    /// <summary>
    /// Implementation of IUploadService over the netCIM server of the configured client endpoint.
    /// </summary>
    public class UploadService : IUploadService
    {
        public event EventHandler<TaskProgressEventArgs> UploadTaskProgress;
        public event EventHandler<EventArgs> UploadTaskStarted;
        public event EventHandler<TaskCompletedEventArgs> UploadTaskCompleted;

        public bool DefaultBootImageExists()
        {
            using (var proxy = new NetCimServerProxy())
            {
                // True when the server lists at least one boot image flagged as default.
                return GetDefaultBootImage(proxy) != null;
            }
        }

        /// <summary>
        /// Copies the boot image folder into a package of the server. Without a default boot image a new package
        /// becomes the default boot image; otherwise the default boot image's package is replaced by the folder.
        /// Failures are reported through UploadTaskCompleted, not thrown.
        /// </summary>
        public async Task UploadBootImage(string sourcePath)
        {
            // Raised before the try, on the caller's thread, ahead of any server call.
            UploadTaskStarted?.Invoke(this, EventArgs.Empty);
            try
            {
                // The server calls and file copying run on a pool thread, so UploadTaskProgress
                // handlers are called on that thread.
                await Task.Run(() =>
                {
                    using (var proxy = new NetCimServerProxy())
                    {
                        var defaultBootImage = GetDefaultBootImage(proxy);
                        // With a default boot image, its package ID is reused and its contents
                        // replaced; with none, CreatePackage returns a fresh ID.
                        string packageID = defaultBootImage != null ? defaultBootImage.Package.ID : proxy.PackageManager.CreatePackage();
                        string packagePath = proxy.PackageManager.GetPackageSourcePath(packageID);

                        OnProgress(0, "Uploading boot image");
                        // Empties the package folder first, subfolders recursively, so no file
                        // from an earlier upload remains beside the new ones.
                        foreach (var entry in new DirectoryInfo(packagePath).GetFileSystemInfos())
                        {
                            if (entry is DirectoryInfo directory) directory.Delete(true); else entry.Delete();
                        }
                        FileHelper.CopyDirectoryStructure(sourcePath, packagePath);

                        OnProgress(90, "Registering boot image");
                        // Called once the folder holds the full copy.
                        proxy.PackageManager.UpdatePackages(packageID);
                        if (defaultBootImage == null)
                        {
                            // Only a new package gets a boot image, named from the local time to
                            // the second, with the source folder as its description.
                            proxy.BootImageManager.AddBootImage(new BootImageAttributes { Name = string.Format("Boot image {0:yyyy-MM-dd HH:mm:ss}", DateTime.Now), Description = sourcePath }, true, packageID);
                        }
                    }
                });
                OnCompleted(true);
            }
            catch (Exception ex)
            {
                // ErrorReason is the server's error code for a NetCimBusinessException, and the
                // fixed text Unexpected error. for any other exception.
                OnCompleted(false, ex.Message, (ex as NetCimBusinessException)?.ErrorCode ?? "Unexpected error.");
            }
        }

        private static Common.BootImageManagement.BootImage GetDefaultBootImage(NetCimServerProxy proxy)
        {
            return proxy.BootImageManager.ListBootImages(new BootImageFilter { IsDefault = true }).Items.FirstOrDefault();
        }

        private void OnProgress(int percentComplete, string message)
        {
            UploadTaskProgress?.Invoke(this, new TaskProgressEventArgs { PercentComplete = percentComplete, Message = message });
        }

        private void OnCompleted(bool success, string errorMessage = null, string errorReason = null)
        {
            UploadTaskCompleted?.Invoke(this, new TaskCompletedEventArgs { Success = success, ErrorMessage = errorMessage, ErrorReason = errorReason });
        }
    }
}
