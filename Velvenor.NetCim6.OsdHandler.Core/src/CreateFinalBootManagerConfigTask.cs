/*
 * Rebuilds the boot configuration store on the boot volume and fills it with entries for a whole
 * deployment job, running only in WinPE. Without native boot, each sequence gets a Windows entry
 * pointing at its work virtual OS file, then a WinPE entry for the boot image is added and the
 * menu timeout is chosen from the sequences' auto-recovery settings. With native boot, only the
 * first sequence gets a Windows entry on the NetCim volume, followed by a WinPE entry and a
 * timeout of 0. It reads FirmwareType, BootVolumeRootPath and the package paths already set on the
 * environment, and any exception reaches Exec, which turns it into a failed result.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
    using System;
    using System.IO;
    using System.Linq;

    using Common.HostRuntimeManagement;

    /// <summary>
    /// The create final boot manager config task.
    /// </summary>
    [Serializable]
    internal class CreateFinalBootManagerConfigTask : AbstractTask
    {
        #region fields

        private readonly DeploymentJob deploymentJob;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateFinalBootManagerConfigTask"/> class.
        /// </summary>
        /// <param name="deploymentJob">
        /// The deployment job.
        /// </param>
        public CreateFinalBootManagerConfigTask(DeploymentJob deploymentJob) : base(TaskType.CreateFinalBootManagerConfig, ExecContext.WinPE)
        {
            if (deploymentJob == null)
            {
                throw new ArgumentNullException("deploymentJob");
            }

            this.deploymentJob = deploymentJob;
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
            // Runs before every CreateBootEntry call in both branches, so all entries below are
            // added to the store built here.
            environment.ScriptEnvironment.RecreateBcdStore(environment.FirmwareType, environment.BootVolumeRootPath);

            if (!this.deploymentJob.NativeBootEnabled)
            {
                // Only the first sequence's entry gets a final argument of true; for sequences A,
                // B and C the flags are true, false and false.
                var isFirstItem = true;
                foreach (var deploymentSequenceConfig in this.deploymentJob.Sequences)
                {
                    var virtualOSPackageReference = deploymentSequenceConfig.VirtualOS.PackageReference;
                    var virtualOSPath = Path.Combine(environment.PackageDirectoryPath, virtualOSPackageReference.PackageID);

                    environment.ScriptEnvironment.CreateBootEntryWindows(environment.FirmwareType, virtualOSPath,
                        virtualOSPackageReference.Version, deploymentSequenceConfig.ID, VirtualOSFileType.Work, deploymentSequenceConfig.Name,
                        deploymentSequenceConfig.VirtualOS.OSVersion, isFirstItem);

                    isFirstItem = false;
                }

                // The boot image path is built from PackageDirectoryRealPath, while the virtual OS
                // paths above use PackageDirectoryPath.
                var bootImagePath = Path.Combine(environment.PackageDirectoryRealPath, this.deploymentJob.BootImage.PackageReference.PackageID);
                var recoveryEnabled = false;
                // Ends true if any sequence enables auto recovery: the loop stops at the first
                // true, otherwise it keeps the last sequence's false. With [false, true, false] it
                // stops at the second; with no sequences it stays false.
                foreach (var job in this.deploymentJob.Sequences)
                {
                    recoveryEnabled = job.AutoRecoveryEnabled;

                    if (recoveryEnabled)
                    {
                        break;
                    }
                }

                environment.ScriptEnvironment.CreateBootEntryWinPE(bootImagePath, environment.FirmwareType, recoveryEnabled);

                // With recovery enabled the timeout is 0; otherwise the job's BootMenuTimeout is
                // used, so recovery off with a timeout of 30 gives 30.
                var menuTimeout = recoveryEnabled ? 0 : this.deploymentJob.BootMenuTimeout;

                environment.ScriptEnvironment.ConfigureBootMgr(menuTimeout);
            }
            else
            {
                // First() throws on an empty Sequences list, which Exec reports as a failed
                // result; sequences after the first get no entry in this branch.
                var deploymentSequenceConfig = this.deploymentJob.Sequences.First();
                environment.ScriptEnvironment.CreateBootEntryWindows(environment.FirmwareType, environment.NetCimVolumeRootPath, 
                                            deploymentSequenceConfig.Name, deploymentSequenceConfig.VirtualOS.OSVersion, true);

                var bootImagePath = Path.Combine(environment.PackageDirectoryRealPath, this.deploymentJob.BootImage.PackageReference.PackageID);
                // Here the WinPE entry's last argument is false and the timeout is 0, whatever the
                // sequences' recovery settings are.
                environment.ScriptEnvironment.CreateBootEntryWinPE(bootImagePath, environment.FirmwareType, false);
                environment.ScriptEnvironment.ConfigureBootMgr(0);
            }

            return new TaskResult(false);
        }
    }
}
