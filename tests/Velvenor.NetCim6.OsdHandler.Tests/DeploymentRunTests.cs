/*
 * Drives the OSD handler's state machine through whole deployment runs against a hosted server and
 * content share. The Windows tools are stubbed, and their calls are read back from ToolsLog. Each
 * test sets up a host or job through the base class's helpers, runs the handler in an execution
 * context, and checks several things: the visited state names, the ClosedState error, the files
 * and registry text on the test disk, and the host job's state. The first test chains runs across
 * reboots, so each phase depends on what the one before left on disk, such as the saved task
 * queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.Common.LogManagement;
using Velvenor.NetCim6.Multicast.Server;
using Velvenor.NetCim6.OsdHandler.Core;
using ServerLogLevel = Velvenor.NetCim6.Multicast.Server.LogLevel;
using Xunit;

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
        public void ADeploymentJob_RunsFromWinPEThroughWindowsSetupAndBack_AndEndsSucceeded_AndASecondJobUpdatesTheHost()
        {
            // The deployment action's PowerShell writes the host name and the character count of
            // setup.txt to action.txt under the log path. The Windows setup phase later expects
            // "PC-OSD 10" there.
            var host = DeploymentJob("Set-Content -Path (Join-Path $NetCimScriptEnvironment.LogPath 'action.txt') -Value \"$($NetCimScriptEnvironment.HostName) $(Get-Content setup.txt -Raw | Measure-Object -Character | Select-Object -ExpandProperty Characters)\"");

            // WinPE: the disk is prepared, the packages are downloaded and the sequence's Windows set up, then the run
            // reboots into Windows setup with the task queue saved.
            var states = Run(ExecContext.WinPE);
            // Checking the message rather than the error object puts any error text into the
            // assertion's failure output.
            Assert.Null(((ClosedState)states.Last()).Error?.Message);
            Assert.Equal("Initialize, GetFullDeploymentJob, CreateTaskSequence, RunTaskSequence, RebootTaskSequence, Closing, Closed", Visited(states));
            var netCim = Path.Combine(Disk, "netCIM");
            Assert.True(File.Exists(Path.Combine(netCim, "NetCimRoot.dat")));
            Assert.True(File.Exists(Path.Combine(netCim, "Cfg", "taskQueue.dmp")));
            // Exactly one package folder must hold the generalized image 001g.vhd; Single fails if
            // none or several do.
            var virtualOSPackage = Directory.GetDirectories(Path.Combine(netCim, "Pkg")).Single(x => File.Exists(Path.Combine(x, "001g.vhd")));
            var shared = Directory.GetDirectories(Path.Combine(Share, "netCimContent")).Single(x => File.Exists(Path.Combine(x, "001g.vhd")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(shared, "001g.vhd")), File.ReadAllBytes(Path.Combine(virtualOSPackage, "001g.vhd")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(shared, "001.vhd")), File.ReadAllBytes(Path.Combine(virtualOSPackage, "001.vhd")));
            // The per-sequence customized image matching s*_001c.vhd. VolumeOf gives the folder
            // whose Windows tree the next assertions inspect.
            var customized = Directory.GetFiles(virtualOSPackage, "s*_001c.vhd").Single();
            var windows = VolumeOf(customized);
            Assert.Contains("SetupComplete", string.Join(",", Directory.GetFiles(Path.Combine(windows, "Windows", "Setup", "Scripts"))));
            // The hive is read as plain text of key=type:value entries, so tags are checked by
            // substring.
            var tags = File.ReadAllText(Path.Combine(windows, "Windows", "System32", "config", "SOFTWARE"));
            // SequenceCompleted stays 0 here and is 1 only after the final WinPE run.
            Assert.Contains(@"Velvenor\netCIM\Config\SequenceCompleted=REG_DWORD:0", tags);
            var dataDisk = Directory.GetFiles(Path.Combine(netCim, "Data", "DataDisk"), "s*.vhdx").Single();
            Assert.Contains(@"Velvenor\netCIM\Config\DataPartitionDriveLetter=REG_SZ:D", tags);
            Assert.Contains(@"Velvenor\netCIM\Config\DataPartitionPath=REG_SZ:" + dataDisk, tags);
            Assert.Contains("bcdedit /create /d Win10 /application osloader", ToolsLog);
            // Still Running, since the job ends only when the sequence is finalized in a later
            // WinPE run.
            Assert.Equal(HostJobState.Running, JobState(host));

            // Windows setup: the queue is restored and the deployment action runs in the set-up Windows, which then
            // reboots into WinPE.
            Boot(windows);
            states = Run(ExecContext.WindowsSetupSuccess);
            Assert.Null(((ClosedState)states.Last()).Error?.Message);
            Assert.Equal("Initialize, RestoreData, RunTaskSequence, RebootTaskSequence, Closing, Closed", Visited(states));
            // PC-OSD is the host name and 10 is the character count of setup.txt, both written by
            // the deployment action.
            Assert.Equal("PC-OSD 10", File.ReadAllText(Path.Combine(netCim, "Log", "action.txt")).Trim());
            Assert.Contains("bcdedit /create /d netCIM /application osloader", ToolsLog);

            // WinPE: the sequence is finalized (its tags say completed, its work snapshot made), the boot manager
            // configured, and the job ends Succeeded with the handler's log lines sent to the server and deleted.
            BootWinPE();
            states = Run(ExecContext.WinPE);
            Assert.Null(((ClosedState)states.Last()).Error?.Message);
            Assert.Equal("Initialize, RestoreData, RunTaskSequence, CompleteTaskSequence, Closing, Closed", Visited(states));
            Assert.Contains(@"Velvenor\netCIM\Config\SequenceCompleted=REG_DWORD:1", File.ReadAllText(Path.Combine(windows, "Windows", "System32", "config", "SOFTWARE")));
            Assert.Single(Directory.GetFiles(virtualOSPackage, "s*_001w.vhd"));
            // The saved queue is gone once the sequence completes, so the following WinPE runs
            // take the GetJob path instead.
            Assert.False(File.Exists(Path.Combine(netCim, "Cfg", "taskQueue.dmp")));
            Assert.Equal(HostJobState.Succeeded, JobState(host));
            var logged = Core.LogManager.ListLogEntries(new LogEntryFilter { Logger = typeof(Core.OsdHandler).FullName }).Items.Select(x => x.Message);
            Assert.Contains("Run handler in context 'WindowsSetupSuccess'", logged);
            // The Windows setup run's log line is in the server's log and has been removed from
            // the WinPE log database.
            Assert.Equal(0, LogRows(WinPELogDatabase, "Run handler in context 'WindowsSetupSuccess'"));

            // WinPE with no new job: the recovery menu boots the sequence the user picks, once.
            states = Run<ShowRecoveryMenuState>(ExecContext.WinPE, menu => menu.SetTemporaryBootSequence(menu.CurrentDeploymentJob.Sequences.Single().ID));
            Assert.Null(((ClosedState)states.Last()).Error?.Message);
            Assert.Equal("Initialize, RestoreData, GetJob, RecoverSequence, ShowRecoveryMenu, SetTemporaryBootSequence, Closing, Closed", Visited(states));
            // A one-time boot sequence set through bcdedit with a GUID boot entry identifier.
            Assert.Matches(@"bcdedit /bootsequence \{[0-9a-f-]{36}\}", ToolsLog);

            // WinPE with a second deployment job of the same sequence: the deployed sequence is kept, and the job
            // ends Succeeded.
            Core.HostJobManager.CreateDeploymentJob(new DeploymentJobConfig { HostIDs = new[] { host }, Name = "Update", AvailableTime = DateTime.UtcNow.AddMinutes(-1) });
            states = Run(ExecContext.WinPE);
            Assert.Null(((ClosedState)states.Last()).Error?.Message);
            // No RebootTaskSequence this time: the run goes straight from RunTaskSequence to
            // CompleteTaskSequence.
            Assert.Equal("Initialize, RestoreData, GetJob, CreateTaskSequence, RunTaskSequence, CompleteTaskSequence, Closing, Closed", Visited(states));
            Assert.Equal(HostJobState.Succeeded, JobState(host, "Update"));
        }

        [Fact]
        public void ANativeBootJob_AppliesTheVirtualOSImageToTheNetCimVolume_AndSetsItUpThereForWindowsSetup()
        {
            // With nativeBoot, the queue, setup hook and registry hive are checked under
            // netCIM\Windows, and no customized s*_001c.vhd may exist.
            DeploymentJob("Write-Output unused", nativeBoot: true);

            var states = Run(ExecContext.WinPE);

            Assert.Null(((ClosedState)states.Last()).Error?.Message);
            Assert.Equal("Initialize, GetFullDeploymentJob, CreateTaskSequence, RunTaskSequence, RebootTaskSequence, Closing, Closed", Visited(states));
            var netCim = Path.Combine(Disk, "netCIM");
            Assert.True(File.Exists(Path.Combine(netCim, "Windows", "netCIM", "Cfg", "taskQueue.dmp")));
            Assert.True(File.Exists(Path.Combine(netCim, "Windows", "Setup", "Scripts", "SetupComplete.cmd")));
            // VirtualOSBoot is 0 in the Windows applied to the netCIM volume.
            Assert.Contains(@"Velvenor\netCIM\Config\VirtualOSBoot=REG_DWORD:0", File.ReadAllText(Path.Combine(netCim, "Windows", "System32", "config", "SOFTWARE")));
            Assert.Contains("dism /Apply-Image", ToolsLog);
            // The boot entry is set to a partition device, not a virtual disk file.
            Assert.Matches(@"bcdedit /set \{[0-9a-f-]{36}\} device partition=", ToolsLog);
            Assert.Empty(Directory.GetFiles(netCim, "s*_001c.vhd", SearchOption.AllDirectories));
        }

        [Fact]
        public void AnUnknownBiosGuid_GoesToHostRegistration_AndClosesForShutdownWhenNoDeploymentIsStarted()
        {
            Serve();

            // The callback answers the registration state with Continue(false). The run then
            // closes without an error and with Shutdown set.
            var states = Run<RegisterHostState>(ExecContext.WinPE, registerHost => registerHost.Continue(false));

            Assert.Equal("Initialize, GetFullDeploymentJob, RegisterHost, Closing, Closed", Visited(states));
            Assert.True(((ClosedState)states.Last()).Shutdown);
            Assert.Null(((ClosedState)states.Last()).Error);
        }

        [Fact]
        public void AKnownHostWithoutJob_ClosesWithTheErrorOfTheState()
        {
            Serve();
            // Registers the host under this machine's SMBIOS GUID as the script environment reads
            // it, but creates no job, so the run fails with "No job data available".
            Host("PC-OSD", HostGroup(), HardwareType(), new ScriptEnvironment(Scripts).GetSMBiosGuid());

            var states = Run(ExecContext.WinPE);

            Assert.Equal("Initialize, GetFullDeploymentJob, Closing, Closed", Visited(states));
            Assert.Equal("No job data available", ((ClosedState)states.Last()).Error.Message);
        }

        [Fact]
        public void AFailingTask_CompletesTheSequenceWithItsError_AndTheJobEndsFailed()
        {
            var host = DeploymentJob("Write-Output unused");
            // Deleting 001.vhd from the share makes the package download fail. The run then goes
            // to CompleteTaskSequence with that error instead of rebooting.
            File.Delete(Directory.GetFiles(Path.Combine(Share, "netCimContent"), "001.vhd", SearchOption.AllDirectories).Single());

            var states = Run(ExecContext.WinPE);

            Assert.Equal("Initialize, GetFullDeploymentJob, CreateTaskSequence, RunTaskSequence, CompleteTaskSequence, Closing, Closed", Visited(states));
            Assert.Contains("1 package files could not be downloaded", ((ClosedState)states.Last()).Error.Message);
            Assert.Equal(HostJobState.Failed, JobState(host));
            // No task queue is left on disk after a failed sequence either.
            Assert.False(File.Exists(Path.Combine(Disk, "netCIM", "Cfg", "taskQueue.dmp")));
        }

        [Fact]
        public void AFailedWindowsSetup_RemovesTheSetupHook_AndTheJobEndsFailed()
        {
            var host = DeploymentJob("Write-Output unused");
            Run(ExecContext.WinPE);
            var windows = VolumeOf(Directory.GetDirectories(Path.Combine(Disk, "netCIM", "Pkg")).SelectMany(x => Directory.GetFiles(x, "s*_001c.vhd")).Single());

            // Windows setup failed and its error handler starts the handler: the queued deployment action can't run.
            Boot(windows);
            // In the WindowsSetupError context the queued action refuses to run, and the sequence
            // completes with that error.
            var states = Run(ExecContext.WindowsSetupError);

            Assert.Equal("Initialize, RestoreData, RunTaskSequence, CompleteTaskSequence, Closing, Closed", Visited(states));
            Assert.Contains("Invalid execution context 'WindowsSetupError'", ((ClosedState)states.Last()).Error.Message);
            // The setup scripts folder is emptied and the setup CmdLine registry value is deleted
            // through reg.
            Assert.Empty(Directory.GetFiles(Path.Combine(windows, "Windows", "Setup", "Scripts")));
            Assert.Contains(@"reg delete HKLM\SYSTEM\Setup /v CmdLine /f", ToolsLog);
            Assert.Equal(HostJobState.Failed, JobState(host));
        }

        [Fact]
        public void AMulticastJob_DownloadsTheLargeFilesFromTheContentServersMulticastServer_AndTheSmallOnesOverHttp()
        {
            var host = DeploymentJob("Write-Output unused", multicast: true);
            var sent = new List<string>();
            var content = Path.Combine(Share, "netCimContent");
            // Same argument order as the settings-based server in MulticastTests. It serves the
            // share's content folder on the content server's address, with command port 18710,
            // sender port 18711, chunk size 8192, send rate 4 * 1048576 and TTL 1.
            var server = new MulticastProviderServer(content, IPAddress.Parse(ContentServerAddress), 18710, IPAddress.Parse("239.255.86.70"), 18711, 8192, 4 * 1048576, 1, ServerLogLevel.Info);
            // SendFileCompleted may fire on server threads, so the list is locked.
            server.SendFileCompleted += (sender, e) => { lock (sent) sent.Add(e.File.RelativeFilePath); };
            server.Start();
            var transferMethods = new List<string>();
            try
            {
                // onStart sees each state as it starts. Only the task run state gets a handler,
                // which records the TransferMethod of step 2 of the package download task.
                Run(ExecContext.WinPE, onStart: state =>
                {
                    if (state is RunTaskSequenceState run)
                        run.TaskProgressChanged += (sender, e) => { if (e.Task.Type == TaskType.DownloadPackages && e.TaskStepNumber == 2) transferMethods.Add(e.ExtendedValues["TransferMethod"]); };
                });
            }
            finally
            {
                // Stopped in finally so the ports are released even when the run throws.
                server.Stop();
            }

            var generalized = Directory.GetFiles(content, "001g.vhd", SearchOption.AllDirectories).Single();
            // Only the generalized image went over multicast, named by its path relative to the
            // content folder; the +1 drops the separator.
            Assert.Equal(new[] { generalized.Substring(content.Length + 1) }, sent);
            // The package id is the share folder name up to its first underscore, and the disk
            // folder under Pkg is named by that id alone.
            var package = Path.GetFileName(Path.GetDirectoryName(generalized)).Split('_')[0];
            Assert.Equal(File.ReadAllBytes(generalized), File.ReadAllBytes(Path.Combine(Disk, "netCIM", "Pkg", package, "001g.vhd")));
            // 001.vhd arrives intact as well, although the multicast server sent only 001g.vhd.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(generalized), "001.vhd")), File.ReadAllBytes(Path.Combine(Disk, "netCIM", "Pkg", package, "001.vhd")));
            Assert.Contains("Multicast", transferMethods);
            // Still Running, since this run ended at the reboot into Windows setup.
            Assert.Equal(HostJobState.Running, JobState(host));
        }
    }
}
