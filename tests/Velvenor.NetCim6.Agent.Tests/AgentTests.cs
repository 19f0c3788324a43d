/*
 * Tests the agent end to end. Each test sets the agent's registry values with Config or writes its
 * files under Folder, then calls Serve where a server must answer, and only then StartAgent. It
 * then drives the agent through Run, the local proxy or its logging, and checks the server's rows,
 * the agent's log table and the command lines gathered in Tools. Results that come later, such as
 * a restart or forwarded logs, are awaited with Eventually, not asserted at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using log4net.Config;
using Velvenor.NetCim6.Agent.Client;
using Velvenor.NetCim6.Agent.Common;
using Velvenor.NetCim6.Agent.Core;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.DataAccess;
using Xunit;

// Mono finds the contract of a "*" client endpoint by name in the loaded assemblies, in load order, reading all types
// of each; Core's WIF-based classes can't be read under Mono. These forwarders answer before Core is reached.
[assembly: TypeForwardedTo(typeof(IWcfNetCimServer))]
[assembly: TypeForwardedTo(typeof(IWcfNetCimServerPublic))]

namespace Velvenor.NetCim6.Agent.Tests
{
    /// <summary>
    /// The Database category lets a runner pick out or skip these tests, which need a fresh
    /// database.
    /// </summary>
    [Trait("Category", "Database")]
    public sealed class AgentTests : AgentTest
    {
        [Fact]
        public void TheAgent_ServesTheConfigOfTheRegistry_AtItsLocalEndpoint_OnTheLoopbackAddressOnly()
        {
            // The drive letter is stored as "D:", and the assertion below expects only its letter
            // 'D' from DataPartitionDriveLetter.Value.
            Config(("SequenceID", 7), ("SequenceName", "Win10 Lab"), ("HostGroupName", "Lab"), ("VirtualOSVersion", 3), ("DataPartitionDriveLetter", "D:"));
            StartAgent();
            using (var proxy = new AgentProxyLocal())
            {
                var config = proxy.GetNetCimConfig();
                // One tuple comparison checks all six fields together, so a failure shows every
                // value. SequenceCompleted is expected false because it is never set here.
                Assert.Equal((7, "Win10 Lab", "Lab", 3, 'D', false), (config.SequenceID, config.SequenceName, config.HostGroupName, config.VirtualOSVersion, config.DataPartitionDriveLetter.Value, config.SequenceCompleted));
            }

            // Another address of this machine, at the same port, is not answered.
            var other = new UriBuilder(AgentProxyLocal.LocalAddress.Uri) { Host = "127.0.0.6" }.Uri;
            // ThrowsAny accepts any CommunicationException subtype, such as
            // EndpointNotFoundException, whichever the refused connection raises.
            using (var factory = new ChannelFactory<IAgentServerLocal>(AgentProxyLocal.CreateLocalBinding(), new EndpointAddress(other)))
                Assert.ThrowsAny<CommunicationException>(() => factory.CreateChannel().GetNetCimConfig());
        }

        [Fact]
        public void TheInterfacesJob_SendsThisMachinesInterfaces_ToTheHostOfItsBiosGuid()
        {
            // Serve has to come before Host and any use of Core, since it builds Core and the
            // server the agent reaches.
            Serve();
            var host = Host("PC-A", HostGroup("Lab", new[] { ContentServer() }), HardwareType(), MachineGuid);
            Config(("SequenceCompleted", 1));
            StartAgent();
            Run("SendNetworkInterfacesJob");
            // The names are read back from the server's database, filtered to this one host's ID.
            var sent = NetworkInterfaceDataAccessFactory.CreateNetworkInterfaceDataAccess(PermissionDataAccessFactory.CreateOpenRuntimePermissionReader())
                .ListNetworkInterfaces(new NetworkInterfaceFilter { HostIDs = new List<int> { host } }).Items.Select(n => n.Name);
            // The IPv4 adapters with a MAC address (loopback has none, so the job leaves it out).
            var expected = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.Supports(NetworkInterfaceComponent.IPv4) && n.GetPhysicalAddress().GetAddressBytes().Length == 6).Select(n => n.Name);
            // Both sides are sorted so that the order in which adapters are listed or sent doesn't
            // matter.
            Assert.Equal(expected.OrderBy(n => n), sent.OrderBy(n => n));
        }

        [Fact]
        public void ARefresh_PollsTheServer_AndForAPendingJobRestartsIntoTheNetCimBootEntry()
        {
            Serve();
            var guid = MachineGuid;
            // An AvailableTime a minute before now makes the job already due when the agent polls.
            Core.HostJobManager.CreateDeploymentJob(new DeploymentJobConfig { HostIDs = new[] { Host("PC-A", HostGroup("Lab", new[] { ContentServer() }), HardwareType(), guid) }, Name = "Deploy", AvailableTime = DateTime.UtcNow.AddMinutes(-1) });
            var entry = NetCimBootEntry();
            Config(("SequenceCompleted", 1));
            StartAgent();
            Run("CheckForNewHostJobsJob", () => { using (var proxy = new AgentProxy("127.0.0.1", 18501)) proxy.Refresh(); });
            Assert.Contains("bcdedit /bootsequence " + entry, Tools);
            // The boot sequence is asserted at once but the restart only eventually, so the
            // restart may land after Run returns. This path waits 60, unlike the recovery's 0.
            Eventually(() => Tools.Any(l => l.StartsWith("shutdown /r /t 60")));
        }

        [Fact]
        public void ThePoll_WithNoPendingJob_NeitherSetsTheBootSequenceNorRestarts()
        {
            Serve();
            Host("PC-A", HostGroup("Lab", new[] { ContentServer() }), HardwareType(), MachineGuid);
            // The boot entry exists here, so a missing bcdedit line can only mean that no job was
            // found.
            NetCimBootEntry();
            Config(("SequenceCompleted", 1));
            StartAgent();
            Run("CheckForNewHostJobsJob");
            Assert.DoesNotContain(Tools, l => l.StartsWith("bcdedit /bootsequence") || l.StartsWith("shutdown"));
        }

        [Fact]
        public void TheLogAgent_ForwardsTheRowsLoggedIntoAgentSdf_AndDeletesThem()
        {
            Serve();
            Host("PC-A", HostGroup("Lab", new[] { ContentServer() }), HardwareType(), MachineGuid);
            // log4net is configured from the agent's own config so that the Disk logger writes
            // into the agent's local log table.
            XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Agent.exe.config")));
            StartAgent();
            log4net.LogManager.GetLogger("Disk").Warn("disk almost full");
            Eventually(() => Core.LogManager.ListLogEntries().Items.Any(e => e.Message == "disk almost full"));
            // Assert.Equal compares the int 0 with the returned object, so Sql must give back an
            // Int32 count, not a long.
            Assert.Equal(0, Sql("SELECT COUNT(*) FROM LogEntry WHERE Message = @m", ("@m", "disk almost full")));
        }

        [Fact]
        public void TheLogAgent_KeepsTheRowsItCouldNotSend_AndForwardsThemOnceTheServerAnswers()
        {
            XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Agent.exe.config")));
            // The entry is logged before the agent starts and before any server is served, so the
            // first send has nowhere to go.
            log4net.LogManager.GetLogger("Disk").Warn("disk almost full");
            StartAgent();
            // No server answers yet: the first cycle's send fails, and the agent logs that.
            Eventually(() => Convert.ToInt32(Sql("SELECT COUNT(*) FROM LogEntry WHERE Message = 'Error while sending log entries'")) > 0);
            // The server is only started once the failed send has been logged, which proves the
            // row was kept and sent on a later cycle.
            Serve();
            Host("PC-A", HostGroup("Lab", new[] { ContentServer() }), HardwareType(), MachineGuid);
            Eventually(() => Core.LogManager.ListLogEntries().Items.Any(e => e.Message == "disk almost full"));
        }

        [Fact]
        public void ARecovery_IsRefused_WhileLocalRapidRecoveryIsOff()
        {
            // LocalRapidRecoveryEnabled is left unset, so recovery is off and the agent must
            // refuse with that error code.
            Config(("SequenceID", 42), ("VirtualOSBoot", 1));
            StartAgent();
            using (var proxy = new AgentProxyLocal())
                Assert.Equal("LOCAL_RAPID_RECOVERY_DISABLED", Assert.Throws<AgentException>(() => proxy.RestartAndRecoverCurrentOsdSequence()).ErrorCode);
            Assert.DoesNotContain(Tools, l => l.StartsWith("shutdown"));
        }

        [Fact]
        public void ARecovery_LeavesTheRecoveryFileOfTheSequence_AndRestartsIntoNetCim()
        {
            var entry = NetCimBootEntry();
            Config(("SequenceID", 42), ("VirtualOSBoot", 1), ("LocalRapidRecoveryEnabled", 1));
            StartAgent();
            using (var proxy = new AgentProxyLocal())
                proxy.RestartAndRecoverCurrentOsdSequence();
            // The file name comes from the SequenceID: 42 gives recover_s42.dat.
            Assert.True(File.Exists(Path.Combine(Folder, "netCIM", "Tmp", "recover_s42.dat")));
            Assert.Contains("bcdedit /bootsequence " + entry, Tools);
            Eventually(() => Tools.Any(l => l.StartsWith("shutdown /r /t 0")));
        }

        [Fact]
        public void TheDataPartition_IsMountedThroughItsScript_OnceTheSequenceIsCompleted()
        {
            var disk = Path.Combine(Folder, "Data.vhdx");
            // An empty file is enough as the disk, since only the diskpart and mountvol command
            // lines are checked.
            File.WriteAllText(disk, "");
            Config(("SequenceCompleted", 1), ("DataPartitionPath", disk), ("DataPartitionVolumePath", @"\\?\Volume{5b0e1f2a-0000-0000-0000-100000000000}\"), ("DataPartitionDriveLetter", "E:"));
            StartAgent();
            Eventually(() => Tools.Contains(@"mountvol E: \\?\Volume{5b0e1f2a-0000-0000-0000-100000000000}\"));
            Assert.Contains($"diskpart select vdisk file=\"{disk}\"", Tools);
        }

        [Fact]
        public void TheLogonMonitor_WithoutTheUsersLogon_MarksTheTaskFailedAfterItsTimeout_AndRestarts()
        {
            var task = Path.Combine(Folder, "netCIM", "Tmp", "userLogonTask.json");
            // State 0 with no logon by ann leads to State 2, "Logon timeout.", and a forced
            // restart (/f) with no delay.
            File.WriteAllText(task, "{\"UserName\":\"ann\",\"LogonTimeout\":300,\"LogonSuccessWaitTime\":0,\"State\":0}");
            StartAgent();
            Eventually(() => Tools.Contains("shutdown /r /f /t 0"));
            var result = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(task));
            Assert.Equal((2, "Logon timeout."), ((int)result["State"], (string)result["ErrorMessage"]));
        }

        [Fact]
        public void AScriptThatFails_SurfacesAsTheRuntimeExceptionOfTheScriptRun()
        {
            // No boot entry is set up in this test, so the script fails, and its message must come
            // through unchanged as a RuntimeException.
            Assert.Equal("No boot entry named 'netCIM'.", Assert.Throws<RuntimeException>(() => new ScriptEnvironment(Scripts).SetTemporaryBootSequence("netCIM")).Message);
        }

        [Fact]
        public void TheSdfLogSource_CountsItsRows_AndGivesTheLatestDate()
        {
            var latest = new DateTime(2026, 3, 4, 5, 6, 7, 890);
            // The latest date is inserted in the middle, so LatestLogDate must be the maximum, not
            // the last row written. Its 890 milliseconds must also survive the round trip.
            foreach (var date in new[] { latest.AddHours(-1), latest, latest.AddDays(-1) })
                Sql("INSERT INTO LogEntry (Date, Application, Thread, Level, Logger, Message, Exception) VALUES (@d, 'Agent', '1', 'INFO', 'Test', 'm', '')", ("@d", date));
            var source = new SqlCeLogSource(Sdf);
            // Count must be 3 for the three rows inserted above.
            Assert.Equal((3, latest), (source.Count, source.LatestLogDate.Value));
        }
    }
}
