/*
 * Runs in the WindowsSetupSuccess context. It first writes the Winlogon auto-logon values into
 * HKLM with an AutoLogonCount of 1. It then serializes a Pending UserLogonTaskInfo, carrying the
 * logon timeout and success wait time, into the temp directory. FinalizeUserLogonTask later reads
 * the same file through UserLogonTaskFileName and checks the stored user name and state.
 * UserLogonTaskInfo is the JSON shape both tasks share.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
    using System;
    using System.IO;

    using Microsoft.Win32;
    using Newtonsoft.Json;

    using Common.HostRuntimeManagement;

    /// <summary>
    /// Has Windows log the user on once at the next start and leaves a pending user logon task in
    /// Tmp\userLogonTask.json. The agent's logon monitor waits for that logon, stores the outcome
    /// in the same file, hooks the handler into the next start and restarts the machine.
    /// </summary>
    [Serializable]
    public class PrepareUserLogonTask : AbstractTask
    {
        /// <summary>
        /// FinalizeUserLogonTask combines this with the temp directory in the same way, so both
        /// tasks point at one file.
        /// </summary>
        internal const string UserLogonTaskFileName = "userLogonTask.json";

        private const string WinlogonKeyPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon";

        private readonly string userDomain;

        private readonly string userName;

        private readonly string userPassword;

        private readonly int logonTimeout;

        private readonly int logonSuccessWaitTime;

        public PrepareUserLogonTask(DeploymentSequenceConfig deploymentSequenceConfig, string userDomain, string userName, string userPassword, int logonTimeout, int logonSuccessWaitTime)
            : base(TaskType.PrepareUserLogon, ExecContext.WindowsSetupSuccess)
        {
            // An empty user name is rejected like null, both with ArgumentNullException.
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException("userName");
            }

            this.DeploymentSequenceConfig = deploymentSequenceConfig ?? throw new ArgumentNullException("deploymentSequenceConfig");
            // A null domain or password becomes an empty string, so the registry receives empty
            // strings rather than null.
            this.userDomain = userDomain ?? string.Empty;
            this.userName = userName;
            this.userPassword = userPassword ?? string.Empty;
            this.logonTimeout = logonTimeout;
            this.logonSuccessWaitTime = logonSuccessWaitTime;
            this.UserLogonName = string.IsNullOrEmpty(this.userDomain) ? userName : string.Format(@"{0}\{1}", this.userDomain, userName);
        }

        public DeploymentSequenceConfig DeploymentSequenceConfig { get; }

        public string UserLogonName { get; }

        protected override TaskResult DoExec(IHandlerEnvironment environment)
        {
            var registry = environment.WindowsRegistryHelper;
            // All registry values are set before the task file is written, so a failing registry
            // write leaves no Pending file behind.
            registry.SetRegistryValue(RegistryHive.LocalMachine, WinlogonKeyPath, "DefaultDomainName", this.userDomain);
            registry.SetRegistryValue(RegistryHive.LocalMachine, WinlogonKeyPath, "DefaultUserName", this.userName);
            registry.SetRegistryValue(RegistryHive.LocalMachine, WinlogonKeyPath, "DefaultPassword", this.userPassword);
            // AutoAdminLogon is written as the string "1", while AutoLogonCount is passed as the
            // integer 1, which limits the automatic logon to one start.
            registry.SetRegistryValue(RegistryHive.LocalMachine, WinlogonKeyPath, "AutoAdminLogon", "1");
            registry.SetRegistryValue(RegistryHive.LocalMachine, WinlogonKeyPath, "AutoLogonCount", 1);

            // ErrorMessage stays null in the Pending file; FinalizeUserLogonTask reads it only
            // when State is not Success.
            var taskInfo = new UserLogonTaskInfo
            {
                UserDomainName = this.userDomain,
                UserName = this.userName,
                LogonTimeout = this.logonTimeout,
                LogonSuccessWaitTime = this.logonSuccessWaitTime,
                State = UserLogonState.Pending
            };
            environment.FileSystemHelper.WriteTextFile(Path.Combine(environment.TempDirectoryPath, UserLogonTaskFileName), JsonConvert.SerializeObject(taskInfo));

            return new TaskResult(true);
        }
    }

    /// <summary>
    /// The user logon task file shared with the agent's logon monitor.
    /// </summary>
    internal class UserLogonTaskInfo
    {
        /// <summary>
        /// Json.NET's default serialization turns these property names into the file's keys, so
        /// renaming one changes the format that both tasks and the logon monitor read.
        /// </summary>
        public string UserDomainName { get; set; }

        public string UserName { get; set; }

        public int LogonTimeout { get; set; }

        public int LogonSuccessWaitTime { get; set; }

        public UserLogonState State { get; set; }

        public string ErrorMessage { get; set; }
    }
}
