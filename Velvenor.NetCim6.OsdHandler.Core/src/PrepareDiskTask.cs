/*
 * Partitions the disk in WinPE, loads the resulting volume layout into the shared environment, and
 * saves the deployment job under the config directory. OsdHandler log files already in the log
 * directory are detached from the log agent first. The paths it writes onto the environment are
 * what the derived path properties and later tasks read, so it has to run before tasks that use
 * them.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
    using System;
    using System.Reflection;

    using Common.HostRuntimeManagement;

    using log4net;

    /// <summary>
    /// The prepare disk task.
    /// </summary>
    [Serializable]
    internal class PrepareDiskTask : AbstractTask
    {
        [NonSerialized]
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public PrepareDiskTask(DeploymentJob deploymentJob, int appleComputerFirstAvailablePartitionNumber) 
            : base(TaskType.PrepareDisk, ExecContext.WinPE)
        {
            if (deploymentJob == null)
            {
                throw new ArgumentNullException("deploymentJob");
            }

            this.deploymentJob = deploymentJob;
            this.appleComputerFirstAvailablePartitionNumber = appleComputerFirstAvailablePartitionNumber;
        }

        protected override TaskResult DoExec(IHandlerEnvironment environment)
        {
            // Runs before the disk is prepared; its errors are only logged as warnings and never
            // stop this task.
            DetachDiskLogSources(environment);

            environment.ScriptEnvironment.PrepareDisk(environment.FirmwareType, this.deploymentJob.NativeBootEnabled, this.appleComputerFirstAvailablePartitionNumber);

            var volumeConfiguration = environment.ScriptEnvironment.LoadVolumeConfiguration(environment.FirmwareType, environment.ExecContext);
            // These four assignments replace the environment's paths; in HandlerEnvironment,
            // ConfigDirectoryPath and LogDirectoryPath derive from NetCimRootDirectoryPath, so
            // SetRootPath below sees the new root.
            environment.BootVolumeRootPath = volumeConfiguration.BootVolumeRootPath;
            environment.NetCimVolumeRootPath = volumeConfiguration.NetCimVolumeRootPath;
            environment.NetCimRootDirectoryPath = volumeConfiguration.NetCimRootDirectoryPath;
            environment.NetCimRootDirectoryRealPath = volumeConfiguration.NetCimRootDirectoryRealPath;

            // Storage failures are returned here as a failed result with the exception's message,
            // without reaching Exec's catch, so Exec logs no error for them.
            try
            {
                environment.StorageManager.SetRootPath(environment.ConfigDirectoryPath);
                environment.StorageManager.SetDeploymentJob(this.deploymentJob, this.deploymentJob.Sequences);
                return new TaskResult(false);
            }
            catch (Exception ex)
            {
                return new TaskResult(ex.Message, false);
            }
        }

        private static void DetachDiskLogSources(IHandlerEnvironment environment)
        {
            try
            {
                if (environment.FileSystemHelper.DirectoryExists(environment.LogDirectoryPath))
                {
                    // Each file matching OsdHandler*.sdf in the log directory is removed as a log
                    // source, each given at most 10 seconds.
                    foreach (var file in environment.FileSystemHelper.GetFiles(environment.LogDirectoryPath, "OsdHandler*.sdf"))
                    {
                        int maximumDetachmentDurationInSeconds = 10;
                        environment.LogAgent.RemoveLogSource(file, maximumDetachmentDurationInSeconds);
                    }
                }                
            }
            catch (Exception ex)
            {
                Log.Warn("Error while detaching log sources.", ex);
            }
        }

        private readonly DeploymentJob deploymentJob;

        private readonly int appleComputerFirstAvailablePartitionNumber;
    }
}
