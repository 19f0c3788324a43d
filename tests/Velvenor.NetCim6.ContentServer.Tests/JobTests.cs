/*
 * Drives the content server end to end. Each test sets up a content server row, packages and
 * distributions through Core, then starts the share and the content server. It then polls the
 * distribution's state and checks the files under Root and the paths the share served. Revisions
 * live in folders named after the package ID plus _ and the revision number. Later steps prompt
 * the content server again through Core.Start, a proxy Refresh or Distribute. The last test
 * receives the wake-on-LAN broadcast and the agent refresh that follow a pushed job.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Velvenor.NetCim6.Agent.Common;
using Velvenor.NetCim6.Common.HostGroupManagement;
using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.Common.PackageManagement;
using Velvenor.NetCim6.ContentServer.Client;
using Xunit;

namespace Velvenor.NetCim6.ContentServer.Tests
{
    /// <summary>
    /// One test per job of the content server, run from its service start against the hosted server.
    /// </summary>
    [Trait("Category", "Database")]
    public class JobTests : ContentServerTest
    {
        [Fact]
        public void ADistributedPackage_IsDownloadedIntoItsRevisionFolder_AndANewRevisionFetchesOnlyTheChangedFile()
        {
            ContentServer(Name);
            var id = Package("a.txt", "alpha", Path.Combine("sub", "b.txt"), "beta");
            Core.PackageDistributionManager.AddDistributedPackages(Name, new[] { id });
            StartShare();
            StartContentServer();

            WaitForState(id, PackageDistributionState.Distributed);
            Assert.Equal(new[] { "alpha", "beta" }, new[] { Local(id + "_1", "a.txt"), Local(id + "_1", Path.Combine("sub", "b.txt")) });
            // Sorting makes the check independent of download order. Two entries mean each file of
            // revision 1 was fetched exactly once.
            Assert.Equal(new[] { $"{id}/a.txt", $"{id}/sub/b.txt" }, Requests.OrderBy(x => x));

            WriteFiles(id, Path.Combine("sub", "b.txt"), "beta 2");
            Core.PackageManager.UpdatePackages(id);
            // The server's distribution pass moves the distribution to the new revision and tells the content server.
            Core.Start();
            WaitFor(() => Distribution(id).Revision == 2 && Distribution(id).State == PackageDistributionState.Distributed);
            Assert.Equal(new[] { "alpha", "beta 2" }, new[] { Local(id + "_2", "a.txt"), Local(id + "_2", Path.Combine("sub", "b.txt")) });
            Assert.False(Directory.Exists(Path.Combine(Root, id + "_1")));
            // Skip(2) drops the two fetches of revision 1. The single remaining entry, sub/b.txt,
            // shows that a.txt reached the _2 folder without being downloaded again.
            Assert.Equal(new[] { $"{id}/sub/b.txt" }, Requests.Skip(2));
        }

        [Fact]
        public void APackageWhoseFileTheShareLacks_EndsFailedWithTheMessage()
        {
            ContentServer(Name);
            var id = Package("a.txt", "alpha", "b.txt", "beta");
            // Removing b.txt from the source after the package was made means the share has no
            // b.txt to serve, while a.txt can still be fetched.
            File.Delete(Path.Combine(Core.PackageManager.GetPackageSourcePath(id), "b.txt"));
            Core.PackageDistributionManager.AddDistributedPackages(Name, new[] { id });
            StartShare();
            StartContentServer();

            WaitForState(id, PackageDistributionState.Failed);
            Assert.Contains($"/netcimsource/{id}/b.txt", Distribution(id).ErrorMessage);
            Assert.Contains("404", Distribution(id).ErrorMessage);
            // A failed download leaves no revision folder behind, even though a.txt was available.
            Assert.False(Directory.Exists(Path.Combine(Root, id + "_1")));
        }

        [Fact]
        public void AFolderDroppedIntoTheRoot_IsRegisteredWithTheServer_AndCompleted()
        {
            ContentServer(Name);
            var id = Package("a.txt", "alpha");
            // The folder is named by the bare package ID with no revision suffix. No distribution
            // is added for it beforehand, so reaching Distributed means the content server
            // registered it itself.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(Root, id)).FullName, "a.txt"), "alpha");
            StartShare();
            StartContentServer();

            WaitForState(id, PackageDistributionState.Distributed);
            Assert.Equal("alpha", Local(id + "_1", "a.txt"));
            // Completion moves the content: it now sits in the _1 folder and the bare-ID folder is
            // gone.
            Assert.False(Directory.Exists(Path.Combine(Root, id)));
        }

        [Fact]
        public void APackageNoLongerDistributed_IsRemovedByTheCleanup()
        {
            ContentServer(Name);
            string kept = Package("a.txt", "alpha"), dropped = Package("b.txt", "beta");
            Core.PackageDistributionManager.AddDistributedPackages(Name, new[] { kept, dropped });
            StartShare();
            StartContentServer();
            WaitFor(() => Distribution(kept).State == PackageDistributionState.Distributed && Distribution(dropped).State == PackageDistributionState.Distributed);
            Assert.True(Directory.Exists(Path.Combine(Root, dropped + "_1")));

            // Only the dropped package's distribution row is deleted; the kept one stays assigned
            // to this content server.
            Assert.True(Core.PackageDistributionManager.DeleteDistributedPackages(new[] { Distribution(dropped).ID }));
            // A Refresh on port 80 prompts the content server to run a pass, which removes the
            // folder of the deleted distribution.
            using (var proxy = new ContentServerProxy(Name, 80))
                proxy.Refresh();
            WaitFor(() => !Directory.Exists(Path.Combine(Root, dropped + "_1")));
            Assert.Equal("alpha", Local(kept + "_1", "a.txt"));
        }

        [Fact]
        public void ARefreshPushedByTheServer_EndsTheWaitEarly()
        {
            ContentServer(Name);
            var id = Package("a.txt", "alpha");
            StartShare();
            StartContentServer();
            // The distribution is added two seconds after start and checked two seconds later.
            // Still being Sequenced shows the content server did not fetch it by itself in that
            // time.
            Thread.Sleep(2000);
            Core.PackageDistributionManager.AddDistributedPackages(Name, new[] { id });
            Thread.Sleep(2000);
            Assert.Equal(PackageDistributionState.Sequenced, Distribution(id).State);

            // Distribute forces the distribution and notifies its content server through ContentServerProxy.
            Core.PackageDistributionManager.Distribute(Distribution(id).ID);
            WaitForState(id, PackageDistributionState.Distributed);
            Assert.Equal("alpha", Local(id + "_1", "a.txt"));
        }

        [Fact]
        public void HostsPushedByTheServer_AreWokenOnTheGroupsBroadcastAddress_AndTheirAgentIsRefreshed()
        {
            const string mac = "00:11:22:33:44:55";
            var guid = Guid.NewGuid();
            var group = HostGroup("Lab", new[] { ContentServer(Name) });
            Core.HostGroupManager.AddHostGroupBroadcastAddress(new HostGroupBroadcastAddressAttributes { BroadcastAddress = IPAddress.Parse("127.255.255.255"), Enabled = true }, group);
            var host = Host("PC-A", group, HardwareType(), guid);
            Core.AccessToAllAgentRuntimeManager.SetNetworkInterfaces(guid, new[] { Nic("eth0", mac, "127.0.0.5") });
            Core.HostJobManager.CreateDeploymentJob(new DeploymentJobConfig { HostIDs = new[] { host }, Name = "Deploy", AvailableTime = DateTime.UtcNow, WakeOnLanEnabled = true });
            var agent = new RecordingAgent();
            // Bound to the broadcast address itself: a socket on a unicast address gets no broadcasts.
            using (var wake = new UdpClient(new IPEndPoint(IPAddress.Parse("127.255.255.255"), 9)))
            {
                // The agent listens on the NIC's IP from SetNetworkInterfaces. With Exact
                // host-name comparison it answers only requests addressed to 127.0.0.5.
                var agentHost = new ServiceHost(agent, new Uri("http://127.0.0.5:80/Agent"));
                agentHost.AddServiceEndpoint(typeof(IAgentServer), new BasicHttpBinding(BasicHttpSecurityMode.None) { HostNameComparisonMode = HostNameComparisonMode.Exact }, "");
                agentHost.Open();
                try
                {
                    StartContentServer();
                    var packet = wake.ReceiveAsync();
                    // The server's push scheduler pushes the due job to the group's content server.
                    Core.Start();

                    Assert.True(packet.Wait(TimeSpan.FromSeconds(30)), "No wake-on-LAN packet");
                    // A magic packet is six 0xFF bytes followed by the six MAC bytes repeated
                    // sixteen times: 6 + 16 × 6 = 102, hence Take(102).
                    var magic = Enumerable.Repeat((byte)0xFF, 6).Concat(Enumerable.Repeat(mac.Split(':').Select(x => Convert.ToByte(x, 16)), 16).SelectMany(x => x));
                    Assert.Equal(magic, packet.Result.Buffer.Take(102));
                    // The agent is refreshed only after the six wake packets, ten seconds apart.
                    Assert.False(agent.Refreshed.Wait(TimeSpan.FromSeconds(40)), "The agent was refreshed before it was woken");
                    // The first 40-second window must pass with no refresh and the second must
                    // contain one. This places the refresh 40 to 80 seconds after the first packet
                    // arrived.
                    Assert.True(agent.Refreshed.Wait(TimeSpan.FromSeconds(40)), "The agent was not refreshed");
                }
                finally
                {
                    agentHost.Close();
                }
            }
        }

        /// <summary>
        /// WCF requires InstanceContextMode.Single when a ServiceHost is given a ready-made
        /// instance, as agentHost is.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        private class RecordingAgent : IAgentServer
        {
            /// <summary>
            /// Starts at zero, so Wait returns false until Refresh is called; each call adds one
            /// count.
            /// </summary>
            public readonly SemaphoreSlim Refreshed = new SemaphoreSlim(0);

            public void Refresh() => Refreshed.Release();
        }
    }
}
