/*
 * Runs the user logon tasks against the registry Mono keeps in the test folder and against the
 * task file they share with the logon monitor. The constructor builds one environment per test.
 * Each test runs PrepareUserLogonTask first. It then either plays the monitor by rewriting the
 * task file's State before FinalizeUserLogonTask, or runs ConfigureUserAutoLogonTask and reads the
 * Winlogon values back.
 */
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Velvenor.NetCim6.Common.HostRuntimeManagement;
using Velvenor.NetCim6.OsdHandler.Core;
using Xunit;

namespace Velvenor.NetCim6.OsdHandler.Tests
{
    /// <summary>
    /// The user logon tasks in Windows after setup, on this machine's registry (Mono's, in a test folder) and the netCIM
    /// root's Tmp folder, which the agent's logon monitor shares with them.
    /// </summary>
    [Trait("Category", "Database")]
    public sealed class UserLogonTests : OsdHandlerRun
    {
        private const string Winlogon = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon";
        private readonly DeploymentSequenceConfig sequence = new DeploymentSequenceConfig { ID = 7, Name = "Win10", HostName = "PC-OSD" };
        private readonly HandlerEnvironment environment;

        public UserLogonTests()
        {
            // A fresh environment for each test. Its Tmp folder is created up front, because the
            // tests read and write userLogonTask.json there.
            environment = Handler();
            environment.ExecContext = ExecContext.WindowsSetupSuccess;
            environment.NetCimRootDirectoryPath = Path.Combine(Root, "netCIM");
            Directory.CreateDirectory(environment.TempDirectoryPath);
        }

        private string TaskFile => Path.Combine(environment.TempDirectoryPath, "userLogonTask.json");

        [Fact]
        public void APreparedUserLogon_LogsTheUserOnOnceAfterTheReboot_AndItsFinalizeFailsUnlessTheMonitorSawTheLogon()
        {
            // The last two arguments come back in the task file as LogonTimeout (60000) and
            // LogonSuccessWaitTime (3000), as the assertion below checks.
            var prepared = new PrepareUserLogonTask(sequence, "LAB", "kiosk", "secret", 60000, 3000).Exec(environment);

            Assert.Null(prepared.ErrorMessage);
            Assert.True(prepared.RebootRequired);
            // An AutoLogonCount of 1 limits the automatic logon to a single one, which is what
            // makes the prepared logon happen only once.
            using (var key = Registry.LocalMachine.OpenSubKey(Winlogon))
                Assert.Equal(new object[] { "LAB", "kiosk", "secret", "1", 1 }, new[] { "DefaultDomainName", "DefaultUserName", "DefaultPassword", "AutoAdminLogon", "AutoLogonCount" }.Select(x => key.GetValue(x)));
            var task = JObject.Parse(File.ReadAllText(TaskFile));
            // State 0 is the value the prepare task writes before any monitor has touched the
            // file.
            Assert.Equal(new object[] { "LAB", "kiosk", 60000, 3000, 0 }, new object[] { (string)task["UserDomainName"], (string)task["UserName"], (int)task["LogonTimeout"], (int)task["LogonSuccessWaitTime"], (int)task["State"] });

            // The logon monitor stores the outcome: a timeout fails the finalize task, a completed logon passes it.
            task["State"] = 2;
            task["ErrorMessage"] = "Logon timeout.";
            File.WriteAllText(TaskFile, task.ToString());
            // The failure message joins domain and user as LAB\kiosk and appends the monitor's
            // ErrorMessage. Finalize removes the task file even when it fails.
            Assert.Equal(@"Logon of user 'LAB\kiosk' failed: Logon timeout.", new FinalizeUserLogonTask(sequence, "LAB", "kiosk").Exec(environment).ErrorMessage);
            Assert.False(File.Exists(TaskFile));

            // The file is written again because the failed finalize deleted it.
            task["State"] = 1;
            File.WriteAllText(TaskFile, task.ToString());
            Assert.Null(new FinalizeUserLogonTask(sequence, "LAB", "kiosk").Exec(environment).ErrorMessage);
        }

        [Fact]
        public void ConfiguringAutoLogon_AfterAOneTimeLogon_LeavesAPermanentOne()
        {
            new PrepareUserLogonTask(sequence, "LAB", "kiosk", "secret", 60000, 3000).Exec(environment);

            // An empty domain is accepted and stored as given.
            Assert.Null(new ConfigureUserAutoLogonTask(sequence, "", "admin", "pw").Exec(environment).ErrorMessage);

            using (var key = Registry.LocalMachine.OpenSubKey(Winlogon))
            {
                // The count left by the prepare task is removed, so this auto logon does not run
                // out after one use.
                Assert.Null(key.GetValue("AutoLogonCount"));
                Assert.Equal(new object[] { "", "admin", "pw", "1" }, new[] { "DefaultDomainName", "DefaultUserName", "DefaultPassword", "AutoAdminLogon" }.Select(x => key.GetValue(x)));
            }
        }
    }
}
