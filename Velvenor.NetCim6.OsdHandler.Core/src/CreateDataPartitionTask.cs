namespace Velvenor.NetCim6.OsdHandler.Core
{
    using System;
    using System.IO;
    using Common.HostRuntimeManagement;

    /// <summary>
    /// The create data partition task.
    /// </summary>
    [Serializable]
    public class CreateDataPartitionTask : AbstractTask
    {
        #region fields

        private readonly DeploymentSequenceConfig deploymentSequenceConfig;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateDataPartitionTask"/> class.
        /// </summary>
        /// <param name="deploymentSequenceConfig">
        /// The deployment sequence config.
        /// </param>
        public CreateDataPartitionTask(DeploymentSequenceConfig deploymentSequenceConfig) : base(TaskType.CreateDataPartition, ExecContext.WinPE)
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
            // The data disk is tied to the sequence's virtual OS package and version as well as
            // the sequence ID.
            var virtualOSFilePath = Path.Combine(environment.PackageDirectoryPath, this.deploymentSequenceConfig.VirtualOS.PackageReference.PackageID);

            // DataPartition is read without a null check, so this task expects a sequence that has
            // a data partition.
            environment.ScriptEnvironment.RecreateDataVirtualDisk(environment.DataDiskDirectoryPath, virtualOSFilePath, 
                this.deploymentSequenceConfig.VirtualOS.PackageReference.Version, this.deploymentSequenceConfig.ID, 
                                    this.deploymentSequenceConfig.DataPartition.Size);

            return new TaskResult(false);
        }
    }
}
