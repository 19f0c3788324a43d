namespace Velvenor.NetCim6.OsdHandler.Core
{
    using System;
    using System.IO;

    using Common.HostRuntimeManagement;

    /// <summary>
    /// The recover sequence task.
    /// </summary>
    [Serializable]
    public class RecoverSequenceTask : AbstractTask
    {
        #region fields

        private readonly DeploymentSequenceConfig deploymentSequenceConfig;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="RecoverSequenceTask"/> class.
        /// </summary>
        /// <param name="deploymentSequenceConfig">
        /// The deployment sequence config.
        /// </param>
        public RecoverSequenceTask(DeploymentSequenceConfig deploymentSequenceConfig)
            : base(TaskType.RecoverSequence, ExecContext.WinPE)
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
            var virtualOSPackageReference = this.deploymentSequenceConfig.VirtualOS.PackageReference;
            var virtualOSFilePath = Path.Combine(environment.PackageDirectoryPath, virtualOSPackageReference.PackageID);
            // Recovery only rebuilds the work snapshot from the package file; the customized file
            // is left as it is.
            environment.ScriptEnvironment.RecreateWorkSnapshot(environment.FileSystemHelper, virtualOSFilePath,
                        virtualOSPackageReference.Version, this.deploymentSequenceConfig.ID);

            // No reboot is requested by this task itself.
            return new TaskResult(false);
        }
    }
}
