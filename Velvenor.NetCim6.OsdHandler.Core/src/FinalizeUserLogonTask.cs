/*
 * Runs in the WindowsSetupSuccess context after the logon that PrepareUserLogonTask set up. It
 * builds the path of the shared task file from the temp directory and
 * PrepareUserLogonTask.UserLogonTaskFileName, deserializes the file into UserLogonTaskInfo, then
 * deletes it. The stored user name and state then become the task result.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
    using System;
    using System.IO;

    using Newtonsoft.Json;

    using Common.HostRuntimeManagement;

    /// <summary>
    /// Reads the outcome the agent's logon monitor stored in Tmp\userLogonTask.json: the task
    /// fails unless the logon of this user succeeded. The file is removed either way.
    /// </summary>
    [Serializable]
    public class FinalizeUserLogonTask : AbstractTask
    {
        private readonly string userDomain;

        private readonly string userName;

        public FinalizeUserLogonTask(DeploymentSequenceConfig deploymentSequenceConfig, string userDomain, string userName)
            : base(TaskType.FinalizeUserLogon, ExecContext.WindowsSetupSuccess)
        {
            // An empty user name is rejected just like null, and both raise ArgumentNullException.
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException("userName");
            }

            this.DeploymentSequenceConfig = deploymentSequenceConfig ?? throw new ArgumentNullException("deploymentSequenceConfig");
            this.userDomain = userDomain ?? string.Empty;
            this.userName = userName;
            this.UserLogonName = string.IsNullOrEmpty(this.userDomain) ? userName : string.Format(@"{0}\{1}", this.userDomain, userName);
        }

        public DeploymentSequenceConfig DeploymentSequenceConfig { get; }

        public string UserLogonName { get; }

        protected override TaskResult DoExec(IHandlerEnvironment environment)
        {
            var filePath = Path.Combine(environment.TempDirectoryPath, PrepareUserLogonTask.UserLogonTaskFileName);
            var taskInfo = JsonConvert.DeserializeObject<UserLogonTaskInfo>(environment.FileSystemHelper.ReadAllText(filePath));
            // The file is deleted before either check, so it is gone even when the outcome belongs
            // to another user or reports a failure.
            environment.FileSystemHelper.DeleteFile(filePath);

            // Only the user name is compared, ignoring case and ignoring the domain; UserLogonName
            // appears only in the failure message.
            if (!string.Equals(taskInfo.UserName, this.userName, StringComparison.InvariantCultureIgnoreCase))
            {
                return new TaskResult(string.Format("The user logon task belongs to another user: '{0}'", taskInfo.UserName), false);
            }

            if (taskInfo.State != UserLogonState.Success)
            {
                return new TaskResult(string.Format("Logon of user '{0}' failed: {1}", this.UserLogonName, taskInfo.ErrorMessage), false);
            }

            return new TaskResult(false);
        }
    }
}
