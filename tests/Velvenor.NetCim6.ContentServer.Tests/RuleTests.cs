/*
 * Checks two rules the content server's jobs depend on. A distribution found in Distributing when
 * the content server starts is still downloaded. Losing the server during a download cancels that
 * download. The second test serves the share through its own HttpListener, which trickles a file
 * so the test can see the content server drop the connection.
 */
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Velvenor.NetCim6.Common.PackageManagement;
using Velvenor.NetCim6.Tests;
using Velvenor.NetCim6.Wcf;
using Xunit;

namespace Velvenor.NetCim6.ContentServer.Tests
{
    /// <summary>
    /// The rules the content server's jobs rest on.
    /// </summary>
    [Trait("Category", "Database")]
    public class RuleTests : ContentServerTest
    {
        [Fact]
        public void ADistributionLeftDistributingAtStart_IsResetAndDownloaded()
        {
            ContentServer(Name);
            var id = Package("a.txt", "alpha");
            Core.PackageDistributionManager.AddDistributedPackages(Name, new[] { id });
            // Puts the row into Distributing before the content server runs, as a download left
            // unfinished would.
            Assert.True(Core.PackageDistributionManager.UpdateDistributedPackageState(Distribution(id).ID, PackageDistributionState.Sequenced, PackageDistributionState.Distributing));
            StartShare();
            StartContentServer();

            WaitForState(id, PackageDistributionState.Distributed);
            Assert.Equal("alpha", Local(id + "_1", "a.txt"));
        }

        [Fact]
        public void AFailedHeartbeat_CancelsTheRunningDownload()
        {
            ContentServer(Name);
            var id = Package("big.bin", "0123456789");
            Core.PackageDistributionManager.AddDistributedPackages(Name, new[] { id });
            var requested = new ManualResetEventSlim();
            var aborted = new ManualResetEventSlim();
            // A share that sends the file slowly: 1 kB every 100 ms of a promised 1 MB.
            var share = new HttpListener();
            share.Prefixes.Add("http://127.0.0.2:80/netcimsource/");
            share.Start();
            Task.Run(() =>
            {
                var response = share.GetContext().Response;
                requested.Set();
                // At 1,000 bytes per 100 ms, the promised 1,000,000 bytes would take 100 seconds,
                // far beyond the 15-second wait below. So a set abort means the client closed the
                // connection.
                response.ContentLength64 = 1000000;
                try
                {
                    for (int i = 0; i < 1000; i++)
                    {
                        response.OutputStream.Write(new byte[1000], 0, 1000);
                        response.OutputStream.Flush();
                        Thread.Sleep(100);
                    }
                }
                catch (IOException)
                {
                    // A dropped connection can surface as either exception type, so both count as
                    // cancelled.
                    aborted.Set();
                }
                catch (HttpListenerException)
                {
                    aborted.Set();
                }
            });
            try
            {
                StartContentServer();
                Assert.True(requested.Wait(30000), "The download did not start");
                // Read after the share saw the request, while bytes are still flowing.
                Assert.Equal(PackageDistributionState.Distributing, Distribution(id).State);

                // The server goes away: the next heartbeat fails.
                ((WcfNetCimServerHosts)typeof(HostedServer).GetField("hosts", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this)).Close();
                Assert.True(aborted.Wait(15000), "The download was not cancelled");
                StopContentServer();
                // The cancelled download leaves no revision folder behind.
                Assert.False(Directory.Exists(Path.Combine(Root, id + "_1")));
            }
            finally
            {
                share.Close();
            }
        }
    }
}
