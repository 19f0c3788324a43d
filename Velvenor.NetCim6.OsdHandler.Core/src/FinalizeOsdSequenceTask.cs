/*
 * Completes one deployment sequence in WinPE by removing the OS setup hook, writing sequence tags
 * into the installed OS, and recording the sequence as completed in storage. Without native boot,
 * the sequence's customized virtual OS file is attached, its returned device name serves as the OS
 * root, and afterwards the file is detached and the work snapshot rebuilt. With native boot, the
 * NetCim volume root is used directly and no file is attached or detached. The storage manager is
 * called last, so an exception from any earlier call leaves the sequence unmarked and Exec returns
 * a failed result instead.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
    using System;
    using System.Linq;
    using System.IO;
    using Common.HostRuntimeManagement;

    /// <summary>
    /// The finalize osd sequence task.
    /// </summary>
    [Serializable]
    public class FinalizeOsdSequenceTask : AbstractTask
    {
        #region fields

        private readonly bool nativeBootEnabled;

        private readonly string hostGroupName;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="FinalizeOsdSequenceTask"/> class.
        /// </summary>
        /// <param name="deploymentSequenceConfig">
        /// The deployment sequence config.
        /// </param>
        /// <param name="nativeBootEnabled">
        /// The native boot enabled.
        /// </param>
        /// <param name="hostGroupName">
        /// The host group name.
        /// </param>
        public FinalizeOsdSequenceTask(DeploymentSequenceConfig deploymentSequenceConfig, bool nativeBootEnabled, string hostGroupName)
            : base(TaskType.FinalizeOsdSequence, ExecContext.WinPE)
        {
            // An empty host group name is rejected with the same ArgumentNullException; this check
            // runs before the config null check, so with both missing the host group name is
            // reported.
            if (string.IsNullOrEmpty(hostGroupName))
            {
                throw new ArgumentNullException("hostGroupName");
            }

            this.DeploymentSequenceConfig = deploymentSequenceConfig ?? throw new ArgumentNullException("deploymentSequenceConfig"); 
            this.nativeBootEnabled = nativeBootEnabled;
            this.hostGroupName = hostGroupName;
        }

        /// <summary>
        /// Gets the deployment sequence config.
        /// </summary>
        public DeploymentSequenceConfig DeploymentSequenceConfig { get; }

        /// <summary>
        /// The do exec.
        /// </summary>
        /// <param name="environment">
        /// The environment.
        /// </param>
        /// <returns>
        /// The <see cref="TaskResult"/>.
        /// </returns>
        protected override TaskResult DoExec(IHandlerEnvironment environment)
        {
            var virtualOSPackageReference = this.DeploymentSequenceConfig.VirtualOS.PackageReference;
            var virtualOSFilePath = Path.Combine(environment.PackageDirectoryPath, virtualOSPackageReference.PackageID);

            var deviceName = string.Empty;
            if (!this.nativeBootEnabled)
            {
                deviceName = environment.ScriptEnvironment.AttachVirtualOSDiskFile(virtualOSFilePath,
                                        virtualOSPackageReference.Version, this.DeploymentSequenceConfig.ID, VirtualOSFileType.Customized, false);
            }

            // The OS root both the hook removal and tag writing operate on: the attached device
            // for file-based boot, the NetCim volume for native boot.
            var virtualOSRootPath = !this.nativeBootEnabled ? deviceName : environment.NetCimVolumeRootPath;

            environment.ScriptEnvironment.RemoveOSSetupHook(virtualOSRootPath, true);
            // Null when the sequence has no data partition, otherwise its drive letter as a
            // nullable char, passed on to WriteSequenceTags.
            char? dataPartitionLetter = this.DeploymentSequenceConfig.DataPartition == null ? null : this.DeploymentSequenceConfig.DataPartition.DriveLetter as char?;
            // Single throws unless exactly one VirtualOSVersionItems entry is marked as the target
            // version, and Exec then turns that into a failed result.
            environment.ScriptEnvironment.WriteSequenceTags(virtualOSRootPath, this.hostGroupName, this.DeploymentSequenceConfig.ID, 
                                                            this.DeploymentSequenceConfig.Name, true, this.DeploymentSequenceConfig.VirtualOS.Name,
                                                            this.DeploymentSequenceConfig.VirtualOS.VirtualOSVersionItems.Single(x => x.IsTargetVersion).Version,
                                                            this.DeploymentSequenceConfig.VirtualOS.TargetVersionModificationTime,
                                                            !this.nativeBootEnabled, dataPartitionLetter, 
                                                            environment.DataDiskDirectoryPath);

            if (!this.nativeBootEnabled)
            {
                // Detach comes after the tags are written and before the work snapshot is
                // recreated for the same version and sequence ID.
                environment.ScriptEnvironment.DetachVirtualOSDiskFile(virtualOSFilePath,
                                        virtualOSPackageReference.Version, this.DeploymentSequenceConfig.ID, VirtualOSFileType.Customized);

                environment.ScriptEnvironment.RecreateWorkSnapshot(environment.FileSystemHelper, virtualOSFilePath, 
                    virtualOSPackageReference.Version, this.DeploymentSequenceConfig.ID);
            }

            // Reached only when every call above returned without an exception.
            environment.StorageManager.SetDeploymentSequenceCompleted(this.DeploymentSequenceConfig);
            return new TaskResult(false);
        }
    }
}
