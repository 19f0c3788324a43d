/*
 * Runs one deployment action's PowerShell code once Windows setup has succeeded. The action's code
 * block is written to a new .ps1 file in the temp directory and executed through Script together
 * with the action package's path and an environment object. That object carries the sequence's
 * variables, server host and port, log path, action name, data partition root, host name and host
 * group name. The returned result carries the action's RebootAfterExecution value, and a script
 * failure reaches Exec's catch and becomes a failed result.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using Common.HostRuntimeManagement;

    using Velvenor.PowerShell.Execution;

    /// <summary>
    /// The run deployment action task.
    /// </summary>
    [Serializable]
    public class RunDeploymentActionTask : AbstractTask
    {
        #region fields

        private readonly string hostGroupName;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="RunDeploymentActionTask"/> class.
        /// </summary>
        /// <param name="hostGroupName">
        /// The host group name.
        /// </param>
        /// <param name="deploymentSequenceConfig">
        /// The deployment sequence config.
        /// </param>
        /// <param name="deploymentActionConfig">
        /// The deployment action config.
        /// </param>
        public RunDeploymentActionTask(string hostGroupName, DeploymentSequenceConfig deploymentSequenceConfig, DeploymentActionConfig deploymentActionConfig) : base(TaskType.RunDeploymentAction, ExecContext.WindowsSetupSuccess)
        {
            // An empty name is rejected with ArgumentNullException as well; checks run in order
            // host group name, sequence config, action config, so the first missing one is
            // reported.
            if (string.IsNullOrEmpty(hostGroupName))
            {
                throw new ArgumentNullException("hostGroupName");
            }

            this.hostGroupName = hostGroupName;
            this.DeploymentSequenceConfig = deploymentSequenceConfig ?? throw new ArgumentNullException("deploymentSequenceConfig"); 

            this.DeploymentActionConfig = deploymentActionConfig ?? throw new ArgumentNullException("deploymentActionConfig");
        }

        /// <summary>
        /// Gets the deployment sequence config.
        /// </summary>
        public DeploymentSequenceConfig DeploymentSequenceConfig { get; }

        /// <summary>
        /// Gets the deployment action config.
        /// </summary>
        public DeploymentActionConfig DeploymentActionConfig { get; }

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
            // A new GUID for each run gives a unique file name, so repeated runs of the same
            // action write separate files.
            var scriptFileName = string.Format("{0}.ps1", Guid.NewGuid());
            var scriptFilePath = Path.Combine(environment.TempDirectoryPath, scriptFileName);
            environment.FileSystemHelper.WriteTextFile(scriptFilePath, this.DeploymentActionConfig.PowerShellCodeBlock);

            // The script object is disposed when this block ends, whether Execute returns or
            // throws.
            using (var script = new Script<RunDeploymentActionEnvironment>(environment.TempDirectoryPath, scriptFileName, "NetCimScriptEnvironment"))
            {
                // DataPartitionRootPath turns the partition's drive letter into a root path, so D
                // becomes D:\, and is empty when the sequence has no data partition.
                var executionEnvironment = new RunDeploymentActionEnvironment
                    {
                        Variables = this.DeploymentSequenceConfig.Variables,
                        NetCimServerHostName = environment.NetCimServerHostName,
                        NetCimServerPort = environment.NetCimServerPort,
                        LogPath = environment.LogDirectoryPath,
                        DeployActionName = this.DeploymentActionConfig.Name,
                        DataPartitionRootPath = this.DeploymentSequenceConfig.DataPartition == null
                            ? string.Empty : string.Format("{0}:\\", this.DeploymentSequenceConfig.DataPartition.DriveLetter),
                        HostName = this.DeploymentSequenceConfig.HostName,
                        HostGroupName = this.hostGroupName
                    };

                // Built from the action's own package reference, not the sequence's virtual OS
                // package.
                var packagePath = Path.Combine(environment.PackageDirectoryPath, this.DeploymentActionConfig.PackageReference.PackageID);
                int maximumExecutionTimeInSeconds = -1;
                script.Execute(executionEnvironment, packagePath, maximumExecutionTimeInSeconds);
            }

            // The result carries the action's RebootAfterExecution setting, whereas the other
            // WinPE tasks here pass false.
            return new TaskResult(this.DeploymentActionConfig.RebootAfterExecution);
        }

        /// <summary>
        /// Holds the values handed to the script through Execute; filled once per run in DoExec and
        /// not kept afterwards.
        /// </summary>
        private class RunDeploymentActionEnvironment : IEmptyEnvironment
        {
            #region Properties

            public IDictionary<string, string> Variables { get; set; }

            public string NetCimServerHostName { get; set; }

            public Int32 NetCimServerPort { get; set; }

            public string LogPath { get; set; }

            public string DeployActionName { get; set; }

            public string DataPartitionRootPath { get; set; }

            public string HostName { get; set; }

            public string HostGroupName { get; set; }

            #endregion
        }
    }
}
