namespace Velvenor.NetCim6.Agent.Core
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;

    using log4net;

    using Microsoft.Win32;

    using Velvenor.NetCim6.Agent.Core.TerminalServices;

    using Newtonsoft.Json;

    using Quartz;

    using WindowsRegistry;

    /// <summary>
    /// Quartz job. When a pending user logon task is on disk, it sets a Windows Setup hook, waits
    /// for the named user to become active on the console session, stores the outcome in the same
    /// file and then forces a restart.
    /// </summary>
    internal class LogonMonitorJob : IJob
    {
        public const string Name = "LogonMonitorJob";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly SessionHelper sessionHelper;

        public LogonMonitorJob()
        {
            sessionHelper = new SessionHelper();
        }

        /// <summary>
        /// Checks for a pending user logon task, waits for the user to log on and then reboots the system.
        /// </summary>
        public Task Execute(IJobExecutionContext context)
        {
            Log.Debug("Logon monitor started.");

            // The file is read here and overwritten below with Completed or Failed. A later run no
            // longer finds Pending, so it skips the wait and the reboot.
            var filePath = Environment.ExpandEnvironmentVariables(@"%SystemRoot%\netCIM\Tmp\userLogonTask.json");

            Log.DebugFormat("User logon task file path: '{0}'.", filePath);

            UserLogonTaskInfo taskInfo = null;

            if (File.Exists(filePath))
            {
                Log.Debug("Found user logon task file.");

                try
                {
                    var fileContent = File.ReadAllText(path: filePath);
                    // If the file cannot be read or parsed, taskInfo stays null and the run is
                    // treated as having no pending task.
                    taskInfo = JsonConvert.DeserializeObject<UserLogonTaskInfo>(fileContent);
                }
                catch (Exception exception)
                {
                    Log.Error("Failed to read user logon task file.", exception);
                }
            }
            else
            {
                Log.Debug("No user logon task file found.");
            }

            if (taskInfo != null && taskInfo.State == UserLogonState.Pending)
            {
                Log.Debug("Found pending user logon task.");

                //Configure hook to start OSDHandler after Insecure Windows Setup.
                Log.Debug("Configuring OSDHandler setup hook.");

                var registryHelper = new WindowsRegistryHelper();

                try
                {
                    // A failure to write either value is only logged. The wait and the forced
                    // reboot still follow.
                    registryHelper.SetRegistryValue(
                        RegistryHive.LocalMachine,
                        @"SYSTEM\Setup",
                        "CmdLine",
                        @"netCIM\Bin\OsdHandler\OsdHandler.exe /ExecContext:WindowsSetupSuccess");

                    registryHelper.SetRegistryValue(
                        RegistryHive.LocalMachine,
                        @"SYSTEM\Setup",
                        "SetupType",
                        1);

                    Log.Debug("Successfully configured OSDHandler setup hook.");
                }
                catch (Exception exception)
                {
                    Log.Error("Failed to configure OSDHandler setup hook.", exception);
                }

                //Get important settings.

                var userDomainName = taskInfo.UserDomainName;
                var userName = taskInfo.UserName;
                var logonTimeout = taskInfo.LogonTimeout;
                var logonSuccessWaitTime = taskInfo.LogonSuccessWaitTime;

                Log.DebugFormat(
                    "User logon task info read. " +
                    "UserDomainName: '{0}', UserName: '{1}', LogonTimeout: '{2}', LogonSuccessWaitTime: '{3}'.",
                    userDomainName,
                    userName,
                    logonTimeout,
                    logonSuccessWaitTime);

                //Wait for user to logon.

                var tokenSource = new CancellationTokenSource();

                var logonCompletedSuccessfully = false;

                var waitTask = WaitForLogonToComplete(
                    userDomainName: userDomainName,
                    userName: userName,
                    cancellationToken: tokenSource.Token);

                // The wait ends after logonTimeout without throwing, so completion is checked
                // below rather than assumed.
                waitTask.Wait(logonTimeout);

                if (!waitTask.IsCompleted)
                {
                    Log.Debug("Logon timeout reached. Cancelling task.");

                    tokenSource.Cancel();

                    // The worker checks the token about every 100 ms, so this unbounded wait
                    // returns shortly after cancellation. Result below then never blocks.
                    waitTask.Wait();

                    Log.Debug("Logon task cancelled.");
                }

                var logonMonitorResult = waitTask.Result;

                logonCompletedSuccessfully = logonMonitorResult.LogonCompleted;

                // Any outcome other than an active logon, whether a wrong user or a timeout, is
                // stored as Failed.
                taskInfo.State = logonCompletedSuccessfully ? UserLogonState.Success : UserLogonState.Error;
                taskInfo.ErrorMessage = logonMonitorResult.ErrorMessage;

                try
                {
                    var json = JsonConvert.SerializeObject(taskInfo);
                    File.WriteAllText(path: filePath, contents: json);
                }
                catch (Exception exception)
                {
                    Log.Error("Failed to save user logon task file.", exception);
                }

                // Only a successful logon delays the restart. Example: LogonSuccessWaitTime 30000
                // sleeps 30 s, while a failure restarts at once.
                var rebootDelay = logonCompletedSuccessfully ? logonSuccessWaitTime : 0;

                Log.DebugFormat("Waiting {0} miliseconds before rebooting.", rebootDelay);

                if (rebootDelay > 0)
                {
                    Thread.Sleep(rebootDelay);
                }

                //Reboot.

                var shutdownTimeout = 0;

                Log.Debug("Forcing system reboot.");

                // The restart is requested whatever the outcome, and even if saving the task file
                // failed.
                ScheduleReboot(shutdownTimeout);
            }
            else
            {
                Log.Debug("No pending user logon task found.");
            }

            Log.Debug("Logon monitor completed.");

            return Task.CompletedTask;
        }

        /// <summary>
        /// Polls the console session every 100 ms until the expected user's session is Active, the
        /// session holds another user, or the token is cancelled. An empty domain matches any
        /// domain. The right user in a not yet active state keeps the loop polling.
        /// </summary>
        private async Task<LogonMonitorResult> WaitForLogonToComplete(
            string userDomainName,
            string userName,
            CancellationToken cancellationToken)
        {
            return await Task.Run(() =>
            {
                var userLogonName = string.IsNullOrEmpty(userDomainName)
                    ? userName
                    : string.Format(@"{0}\{1}", userDomainName, userName);

                var logonCompleted = false;
                var taskCompleted = false;
                var errorMessage = string.Empty;

                //Wait until user has completed their logon.
                Log.InfoFormat("Waiting for user '{0}' to be logged in.", userLogonName);
                while (!taskCompleted && !logonCompleted && !cancellationToken.IsCancellationRequested)
                {
                    Thread.Sleep(100);
                    var consoleSession = sessionHelper
                        .GetSessions().Where(x => string.Equals(x.WinStationName, "Console", StringComparison.InvariantCultureIgnoreCase))
                        .FirstOrDefault()
                        ;

                    if (consoleSession != null && !string.IsNullOrEmpty(consoleSession.UserLogonName))
                    {
                        Log.DebugFormat(
                            "Found console session. UserLogonName: '{0}', State: '{1}'.",
                            consoleSession.UserLogonName,
                            consoleSession.State);

                        if (string.Equals(consoleSession.UserName, userName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (string.IsNullOrEmpty(userDomainName) || string.Equals(consoleSession.UserDomain, userDomainName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                Log.Debug("Console session belongs to correct user.");

                                if (consoleSession.State == DeviceTypeConstant.TSTypeConstants.WTSActive)
                                {
                                    logonCompleted = true;
                                    Log.Info("User logon completed.");
                                }

                                // Returns to the loop condition, which exits once logonCompleted
                                // is set and otherwise keeps polling.
                                continue;
                            }
                        }

                        // Reached for a name or domain mismatch. It ends the wait at once with
                        // LogonCompleted false.
                        taskCompleted = true;
                        errorMessage = string.Format("Console session belongs to wrong user. UserLogonName: '{0}'.", consoleSession.UserLogonName);
                        Log.Error(errorMessage);
                    }
                    else
                    {
                        Log.Debug("No console session found.");
                    }
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    errorMessage = "Logon timeout.";
                    Log.Error(errorMessage);
                }

                return new LogonMonitorResult
                {
                    LogonCompleted = logonCompleted,
                    ErrorMessage = errorMessage
                };
            });
        }

        /// <summary>
        /// Force restart without warning. Delay before shutdown is in seconds.
        /// </summary>
        private void ScheduleReboot(int shutdownTimeout)
        {
            // /r restarts, /f closes running applications without prompting, and /t is the delay
            // in seconds, so 0 restarts immediately.
            var info = new ProcessStartInfo("shutdown.exe", $"/r /f /t {shutdownTimeout}");
            info.WindowStyle = ProcessWindowStyle.Hidden;
            info.CreateNoWindow = true;

            using (var process = new Process())
            {
                process.StartInfo = info;

                try
                {
                    Log.DebugFormat("Scheduling reboot to take place in {0} seconds.", shutdownTimeout);
                    process.Start();
                    // If shutdown.exe has not exited within 10 s, reading ExitCode throws
                    // InvalidOperationException, which is logged below as a failure.
                    process.WaitForExit(10000);

                    if (process.ExitCode != 0)
                    {
                        // A non-zero exit code is only logged, so the caller cannot tell that the
                        // restart was not scheduled.
                        throw new Exception($"Exit code {process.ExitCode}");
                    }
                }
                catch (Exception exception)
                {
                    Log.Error("Failed to schedule reboot.", exception);
                }
            }
        }
    }
}
