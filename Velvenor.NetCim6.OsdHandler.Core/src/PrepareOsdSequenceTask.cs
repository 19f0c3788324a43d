/*
 * Runs in WinPE and calls IScriptEnvironment operations in a fixed order. The virtual OS package
 * folder is the package ID under the package directory. The OS volume is built along one of two
 * paths, and its root is kept in osVolumeRootPath: either the attached customized disk's root or
 * the netCIM volume root. The sequence tags are written to that root. On the virtual disk path,
 * the netCIM volume is then mounted inside it and the customized disk is detached.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
    using System;
    using System.IO;
    using System.Linq;

    using Common.HostRuntimeManagement;

    /// <summary>
    /// Makes the operating system volume of a sequence: a customized snapshot of the generalized
    /// virtual OS disk, or under native boot the image applied to the netCIM volume. The volume
    /// gets the sequence tags, marked not completed, and the mount point of the netCIM volume.
    /// </summary>
    [Serializable]
    public class PrepareOsdSequenceTask : AbstractTask
    {
        private readonly bool nativeBootEnabled;

        private readonly string hostGroupName;

        public PrepareOsdSequenceTask(DeploymentSequenceConfig deploymentSequenceConfig, bool nativeBootEnabled, string hostGroupName)
            : base(TaskType.PrepareOsdSequence, ExecContext.WinPE)
        {
            // An empty host group name is rejected like null, both with ArgumentNullException.
            if (string.IsNullOrEmpty(hostGroupName))
            {
                throw new ArgumentNullException("hostGroupName");
            }

            this.DeploymentSequenceConfig = deploymentSequenceConfig ?? throw new ArgumentNullException("deploymentSequenceConfig");
            this.nativeBootEnabled = nativeBootEnabled;
            this.hostGroupName = hostGroupName;
        }

        public DeploymentSequenceConfig DeploymentSequenceConfig { get; }

        protected override TaskResult DoExec(IHandlerEnvironment environment)
        {
            var scriptEnvironment = environment.ScriptEnvironment;
            var virtualOSPackageReference = this.DeploymentSequenceConfig.VirtualOS.PackageReference;
            var virtualOSFilePath = Path.Combine(environment.PackageDirectoryPath, virtualOSPackageReference.PackageID);

            string osVolumeRootPath;
            if (!this.nativeBootEnabled)
            {
                // The customized snapshot must exist before it can be attached by sequence ID. It
                // is attached writable because the tags and the mount point are later written into
                // it.
                scriptEnvironment.CreateCustomizedSnapshot(virtualOSFilePath, virtualOSPackageReference.Version, this.DeploymentSequenceConfig.ID);
                osVolumeRootPath = scriptEnvironment.AttachVirtualOSDiskFile(virtualOSFilePath, virtualOSPackageReference.Version,
                    this.DeploymentSequenceConfig.ID, VirtualOSFileType.Customized, false);
            }
            else
            {
                // The generalized disk is captured to an image in the temp folder, which is then
                // applied to the netCIM volume.
                var generalizedRootPath = scriptEnvironment.AttachVirtualOSDiskFile(virtualOSFilePath, virtualOSPackageReference.Version, VirtualOSFileType.Generalized, true);
                // The image is captured while the generalized disk is attached read-only with
                // sequence ID 0. It is detached with the same ID 0 before the image is applied.
                scriptEnvironment.CreateVirtualOSImage(generalizedRootPath, environment.TempDirectoryPath, environment.LogDirectoryPath);
                scriptEnvironment.DetachVirtualOSDiskFile(virtualOSFilePath, virtualOSPackageReference.Version, 0, VirtualOSFileType.Generalized);
                scriptEnvironment.ApplyVirtualOSImage(environment.NetCimVolumeRootPath, environment.TempDirectoryPath, environment.LogDirectoryPath, environment.NetCimRootDirectoryPath);
                // Under native boot the OS lives directly on the netCIM volume, so the tags go
                // there, and no mount point or detach follows.
                osVolumeRootPath = environment.NetCimVolumeRootPath;
            }

            // The drive letter is boxed to char? so that a missing DataPartition passes null to
            // the script.
            char? dataPartitionLetter = this.DeploymentSequenceConfig.DataPartition == null ? null : this.DeploymentSequenceConfig.DataPartition.DriveLetter as char?;
            // The false argument marks the sequence as not completed. Single requires exactly one
            // target version item and throws on none or several. The virtualOSBoot flag is true
            // only outside native boot.
            scriptEnvironment.WriteSequenceTags(osVolumeRootPath, this.hostGroupName, this.DeploymentSequenceConfig.ID,
                this.DeploymentSequenceConfig.Name, false, this.DeploymentSequenceConfig.VirtualOS.Name,
                this.DeploymentSequenceConfig.VirtualOS.VirtualOSVersionItems.Single(x => x.IsTargetVersion).Version,
                this.DeploymentSequenceConfig.VirtualOS.TargetVersionModificationTime,
                !this.nativeBootEnabled, dataPartitionLetter, environment.DataDiskDirectoryPath);

            if (!this.nativeBootEnabled)
            {
                // This needs the customized disk still attached, since it works on that disk's
                // volume root, so it comes before the detach.
                scriptEnvironment.CreateNetCimMountPoint(osVolumeRootPath, environment.NetCimVolumeRootPath);
                scriptEnvironment.DetachVirtualOSDiskFile(virtualOSFilePath, virtualOSPackageReference.Version, this.DeploymentSequenceConfig.ID, VirtualOSFileType.Customized);
            }

            return new TaskResult(false);
        }
    }
}
