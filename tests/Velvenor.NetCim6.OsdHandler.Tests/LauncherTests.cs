using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Velvenor.NetCim6.OsdHandler.Tests
{
    /// <summary>
    /// The WinPE launcher (033) run from its own Main under Mono, with the Windows tools of stubs/WindowsTools
    /// first on PATH and %SystemRoot% on a temporary folder. The handler is a script the test puts where the
    /// launcher looks for OsdHandler.exe (the WPF app can't run here); Linux exit codes stop at 255, so the
    /// handler can't end with 100000 and only the reboot path can be run.
    /// </summary>
    public class LauncherTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "OsdLauncherTests-" + Guid.NewGuid().ToString("N"));
        private readonly string log;

        public LauncherTests()
        {
            Directory.CreateDirectory(root);
            log = Path.Combine(root, "tools.log");
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private string[] RunLauncher()
        {
            string tools = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "WindowsTools"));
            var startInfo = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OsdHandlerLauncher.exe"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            startInfo.EnvironmentVariables["PATH"] = tools + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            startInfo.EnvironmentVariables["SystemRoot"] = root;
            startInfo.EnvironmentVariables["WINDOWS_TOOLS_LOG"] = log;
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(startInfo))
            {
                process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
            }
            return File.ReadAllLines(log);
        }

        [Fact]
        public void StartsWpeinitThenTheHandlerInWinPEAndRebootsWhenItEnds()
        {
            string handler = Path.Combine(root, "netCIM", "Bin", "OsdHandler", "OsdHandler.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(handler));
            File.WriteAllText(handler, "#!/bin/sh\necho \"OsdHandler $*\" >> \"$WINDOWS_TOOLS_LOG\"\nexit 0\n");
            Process.Start("chmod", "+x " + handler).WaitForExit();

            Assert.Equal(new[] { "wpeinit ", "OsdHandler /ExecContext:WinPE", "wpeutil reboot" }, RunLauncher());
        }

        [Fact]
        public void RebootsWhenTheHandlerCannotStart()
        {
            Assert.Equal(new[] { "wpeinit ", "wpeutil reboot" }, RunLauncher());
        }
    }
}
