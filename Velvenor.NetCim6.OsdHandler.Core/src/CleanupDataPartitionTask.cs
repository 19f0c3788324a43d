namespace Velvenor.NetCim6.OsdHandler.Core
{
    using System;
    using Common.HostRuntimeManagement;

    /// <summary>
    /// The cleanup data partition task.
    /// </summary>
    [Serializable]
    public class CleanupDataPartitionTask : AbstractTask
    {
        #region fields

        private readonly DeploymentSequenceConfig deploymentSequenceConfig;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="CleanupDataPartitionTask"/> class.
        /// </summary>
        /// <param name="deploymentSequenceConfig">
        /// The deployment sequence config.
        /// </param>
        public CleanupDataPartitionTask(DeploymentSequenceConfig deploymentSequenceConfig) : base(TaskType.CleanupDataPartition, ExecContext.WinPE)
        {
            if (deploymentSequenceConfig == null)
            {
                throw new ArgumentNullException("deploymentSequenceConfig");
            }

            this.deploymentSequenceConfig = deploymentSequenceConfig;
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
            // Runs in WinPE only; the data disk is identified by the sequence ID inside the data
            // disk folder.
            environment.ScriptEnvironment.RemoveDataVirtualDisk(environment.DataDiskDirectoryPath, 
                this.deploymentSequenceConfig.ID);
            // A false result marks that no reboot is needed, matching the other WinPE tasks.
            return new TaskResult(false);
        }
    }
}
