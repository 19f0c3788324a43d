namespace Velvenor.NetCim6.OsdHandler.Core
{
    using System;
    using System.IO;
    using Common.HostRuntimeManagement;

    /// <summary>
    /// The cleanup osd sequence task.
    /// </summary>
    [Serializable]
    public class CleanupOsdSequenceTask : AbstractTask
    {
        #region fields

        private readonly DeploymentSequenceConfig deploymentSequenceConfig;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="CleanupOsdSequenceTask"/> class.
        /// </summary>
        /// <param name="deploymentSequenceConfig">
        /// The deployment sequence config.
        /// </param>
        public CleanupOsdSequenceTask(DeploymentSequenceConfig deploymentSequenceConfig) : base(TaskType.CleanupOsdSequence, ExecContext.WinPE)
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
            // The virtual OS file path is the package folder plus the package ID; snapshots are
            // picked out by version and sequence ID.
            var virtualOSFilePath = Path.Combine(environment.PackageDirectoryPath, this.deploymentSequenceConfig.VirtualOS.PackageReference.PackageID);
            environment.ScriptEnvironment.RemoveSnapshots(virtualOSFilePath, 
                this.deploymentSequenceConfig.VirtualOS.PackageReference.Version, this.deploymentSequenceConfig.ID);

            // No reboot is requested after snapshots are removed.
            return new TaskResult(false);
        }
    }
}
