using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.Common.LogManagement;
using Velvenor.NetCim6.OsdHandler.Core;
using Xunit;

// Mono finds the contract of a "*" client endpoint by name in the loaded assemblies; these forwarders answer before
// Core's WIF-based classes are read (see the server tests).
[assembly: TypeForwardedTo(typeof(IWcfNetCimServer))]
[assembly: TypeForwardedTo(typeof(IWcfNetCimServerPublic))]

namespace Velvenor.NetCim6.OsdHandler.Tests
{
    /// <summary>
    /// The handler's deployment run, state by state, from the handler's own wiring against the hosted server and the
    /// content server's share, with the Windows tools stood in.
    /// </summary>
    [Trait("Category", "Database")]
    public sealed class DeploymentRunTests : OsdHandlerRun
    {
        [Fact]
        public void ADeploymentJob_RunsFromWinPEThroughWindowsSetupAndBack_AndEndsSucceeded()
        {
            var host = DeploymentJob("Set-Content -Path (Join-Path $NetCimScriptEnvironment.LogPath 'action.txt') -Value \"$($NetCimScriptEnvironment.HostName) $(Get-Content setup.txt -Raw | Measure-Object -Character | Select-Object -ExpandProperty Characters)\"");

            // WinPE: the disk is prepared, the packages are downloaded and the sequence's Windows set up, then the run
            // reboots into Windows setup with the task queue saved.
            var states = Run(ExecContext.WinPE);
            Assert.Equal("Initialize, GetFullDeploymentJob, CreateTaskSequence, RunTaskSequence, RebootTaskSequence, Closing, Closed", Visited(states));
            Assert.Null(((ClosedState)states.Last()).Error);
            var netCim = Path.Combine(Disk, "netCIM");
            Assert.True(File.Exists(Path.Combine(netCim, "NetCimRoot.dat")));
            Assert.True(File.Exists(Path.Combine(netCim, "Cfg", "taskQueue.dmp")));
            var virtualOSPackage = Directory.GetDirectories(Path.Combine(netCim, "Pkg")).Single(x => File.Exists(Path.Combine(x, "001g.vhd")));
            var shared = Directory.GetDirectories(Path.Combine(Share, "netCimContent")).Single(x => File.Exists(Path.Combine(x, "001g.vhd")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(shared, "001g.vhd")), File.ReadAllBytes(Path.Combine(virtualOSPackage, "001g.vhd")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(shared, "001.vhd")), File.ReadAllBytes(Path.Combine(virtualOSPackage, "001.vhd")));
            var customized = Directory.GetFiles(virtualOSPackage, "s*_001c.vhd").Single();
            var windows = customized + ".volume";
            Assert.Contains("SetupComplete", string.Join(",", Directory.GetFiles(Path.Combine(windows, "Windows", "Setup", "Scripts"))));
            Assert.Contains(@"Velvenor\netCIM\Config\SequenceCompleted=REG_DWORD:0", File.ReadAllText(Path.Combine(windows, "Windows", "System32", "config", "SOFTWARE")));
            Assert.Contains("bcdedit /create /d Win10 /application osloader", ToolsLog);
            Assert.Equal(HostJobState.Running, JobState(host));

            // Windows setup: the queue is restored and the deployment action runs in the set-up Windows, which then
            // reboots into WinPE.
            Boot(windows);
            states = Run(ExecContext.WindowsSetupSuccess);
            Assert.Equal("Initialize, RestoreData, RunTaskSequence, RebootTaskSequence, Closing, Closed", Visited(states));
            Assert.Null(((ClosedState)states.Last()).Error);
            Assert.Equal("PC-OSD 10", File.ReadAllText(Path.Combine(netCim, "Log", "action.txt")).Trim());
            Assert.Contains("bcdedit /create /d netCIM /application osloader", ToolsLog);

            // WinPE: the sequence is finalized (its tags say completed, its work snapshot made), the boot manager
            // configured, and the job ends Succeeded with the handler's log entries on the server.
            BootWinPE();
            states = Run(ExecContext.WinPE);
            Assert.Equal("Initialize, RestoreData, RunTaskSequence, CompleteTaskSequence, Closing, Closed", Visited(states));
            Assert.Null(((ClosedState)states.Last()).Error);
            Assert.Contains(@"Velvenor\netCIM\Config\SequenceCompleted=REG_DWORD:1", File.ReadAllText(Path.Combine(windows, "Windows", "System32", "config", "SOFTWARE")));
            Assert.Single(Directory.GetFiles(virtualOSPackage, "s*_001w.vhd"));
            Assert.False(File.Exists(Path.Combine(netCim, "Cfg", "taskQueue.dmp")));
            Assert.Equal(HostJobState.Succeeded, JobState(host));
            Assert.Equal("deployment run", Core.LogManager.ListLogEntries(new LogEntryFilter { Logger = "OsdHandlerTests" }).Items.Single().Message);
            Assert.Equal(0, LogRows(WinPELogDatabase));
        }
    }
}
