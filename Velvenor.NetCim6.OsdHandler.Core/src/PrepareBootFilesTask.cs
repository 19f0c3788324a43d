/*
 * In WinPE, copies boot manager files out of a generalized virtual OS image onto the boot volume
 * and then prepares the boot configuration store there. The image is attached, read from and
 * detached before the store location is set and the store recreated, all using FirmwareType and
 * BootVolumeRootPath from the environment.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
    using System;
    using System.IO;

    using Velvenor.NetCim6.Common.HostRuntimeManagement;

    /// <summary>
    /// The prepare boot files task.
    /// </summary>
    [Serializable]
    internal class PrepareBootFilesTask : AbstractTask
    {
        public PrepareBootFilesTask(VirtualOSPackageReference virtualOSPackageReference)
            : base(TaskType.PrepareBootFiles, ExecContext.WinPE)
        {
            if (virtualOSPackageReference == null)
            {
                throw new ArgumentNullException("virtualOSPackageReference");
            }

            this.virtualOSPackageReference = virtualOSPackageReference;
        }

        protected override TaskResult DoExec(IHandlerEnvironment environment)
        {
            var virtualOSFilePath = Path.Combine(environment.PackageDirectoryPath, this.virtualOSPackageReference.PackageID);

            // CopyBootMgrFiles reads from the returned mount path; this attach overload takes no
            // sequence ID.
            var virtualOSMountPath = environment.ScriptEnvironment.AttachVirtualOSDiskFile(virtualOSFilePath,
                this.virtualOSPackageReference.Version, VirtualOSFileType.Generalized, true);

            environment.ScriptEnvironment.CopyBootMgrFiles(environment.FirmwareType, environment.BootVolumeRootPath, virtualOSMountPath);

            // Detach requires a sequence ID, given here as 0, while the attach call above took
            // none.
            var deploymentSequenceId = 0;
            environment.ScriptEnvironment.DetachVirtualOSDiskFile(virtualOSFilePath,
                this.virtualOSPackageReference.Version, deploymentSequenceId, VirtualOSFileType.Generalized);

            // The store location is set before the store is recreated, both on the boot volume.
            environment.ScriptEnvironment.SetSystemStoreLocation(environment.FirmwareType, environment.BootVolumeRootPath);
            environment.ScriptEnvironment.RecreateBcdStore(environment.FirmwareType, environment.BootVolumeRootPath);

            return new TaskResult(false);
        }

        #region fields

        private readonly VirtualOSPackageReference virtualOSPackageReference;

        #endregion
    }
}
