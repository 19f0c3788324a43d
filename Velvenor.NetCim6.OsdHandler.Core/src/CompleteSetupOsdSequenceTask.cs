namespace Velvenor.NetCim6.OsdHandler.Core
{
    using System;
    using System.IO;

    using Common.HostRuntimeManagement;

    /// <summary>
    /// The complete setup osd sequence task.
    /// </summary>
    [Serializable]
    public class CompleteSetupOsdSequenceTask : AbstractTask
    {
        #region fields

        private readonly DeploymentSequenceConfig deploymentSequenceConfig;

        private readonly BootImageConfig bootImageConfig;

        private readonly bool nativeBootEnabled;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="CompleteSetupOsdSequenceTask"/> class.
        /// </summary>
        /// <param name="deploymentSequenceConfig">
        /// The deployment sequence config.
        /// </param>
        /// <param name="bootImageConfig">
        /// The boot image config.
        /// </param>
        /// <param name="nativeBootEnabled">
        /// The native boot enabled.
        /// </param>
        public CompleteSetupOsdSequenceTask(DeploymentSequenceConfig deploymentSequenceConfig, BootImageConfig bootImageConfig, 
            Boolean nativeBootEnabled) 
            : base(TaskType.CompleteSetupOsdSequence, ExecContext.WindowsSetupSuccess)
        {
            if (deploymentSequenceConfig == null)
            {
                throw new ArgumentNullException("deploymentSequenceConfig");
            }

            if (bootImageConfig == null)
            {
                throw new ArgumentNullException("bootImageConfig");
            }

            this.deploymentSequenceConfig = deploymentSequenceConfig;
            this.bootImageConfig = bootImageConfig;
            this.nativeBootEnabled = nativeBootEnabled;
        }

        /// <summary>
        /// Gets the deployment sequence config.
        /// </summary>
        public DeploymentSequenceConfig DeploymentSequenceConfig
        {
            get
            {
                return this.deploymentSequenceConfig;
            }
        }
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
            // Runs only after Windows setup succeeded; setup leftovers are cleared before the boot
            // store is rebuilt.
            environment.ScriptEnvironment.CleanupOSSetup();

            // The store is recreated from scratch, so earlier entries are gone and only the WinPE
            // entry added below remains.
            environment.ScriptEnvironment.RecreateBcdStore(environment.FirmwareType, environment.BootVolumeRootPath);

            var bootImagePath = Path.Combine(environment.PackageDirectoryRealPath, this.bootImageConfig.PackageReference.PackageID);
            // The boot image path uses the real package path, since the entry must point at the
            // physical volume.
            environment.ScriptEnvironment.CreateBootEntryWinPE(bootImagePath, environment.FirmwareType, true);

            // Under native boot the OS runs from the NetCim volume, so its mount point is kept.
            if (!this.nativeBootEnabled)
            {
                environment.ScriptEnvironment.RemoveMountPoint(environment.NetCimVolumeRootPath);
            }

            // The boot volume mount point is removed last, after the store on it has been written.
            environment.ScriptEnvironment.RemoveMountPoint(environment.BootVolumeRootPath);
            // True asks for a reboot into the freshly written boot configuration.
            return new TaskResult(true);
        }
    }
}
