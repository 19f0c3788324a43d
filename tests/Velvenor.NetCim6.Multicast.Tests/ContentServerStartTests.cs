/*
 * Checks that starting the content server's service brings up a multicast server over the
 * configured package root, and that stopping it releases the command port. A random 100 KiB file
 * is written under the package root. The service starts through a subclass that calls the
 * protected OnStart and OnStop. A Download client then fetches the file over loopback, and after
 * cleanup a plain TCP connect to the command port must fail.
 */
using System;
using System.IO;
using System.Net.Sockets;
using Velvenor.NetCim6.ContentServer.Wcf;
using Xunit;

namespace Velvenor.NetCim6.Multicast.Tests
{
    /// <summary>The content server's start and stop (014) with the multicast settings of App.config.</summary>
    public sealed class ContentServerStartTests
    {
        [Fact]
        public void TheContentServersStartRunsTheMulticastServerOverThePackageRootAndItsStopClosesTheCommandPort()
        {
            var packageRoot = Path.GetFullPath(MulticastTests.Setting("PackageRootPath"));
            var bytes = new byte[100 * 1024];
            new Random().NextBytes(bytes);
            Directory.CreateDirectory(Path.Combine(packageRoot, "pkg"));
            File.WriteAllBytes(Path.Combine(packageRoot, "pkg", "file.bin"), bytes);
            var destination = Path.Combine(Path.GetTempPath(), "multicast-tests-" + Guid.NewGuid().ToString("N"));
            var service = new StartableService();
            try
            {
                service.Begin();
                // Retransmission limit 3. Wait blocks up to 60 s for DownloadCompleted and then
                // disposes the client.
                var result = new Download(destination, 3).Start(@"pkg\file.bin").Wait();

                Assert.Single(result.CompletedFiles);
                Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(destination, "dest", "pkg", "file.bin")));
            }
            finally
            {
                service.End();
                Directory.Delete(packageRoot, true);
                if (Directory.Exists(destination)) Directory.Delete(destination, true);
            }
            // Runs after the finally block has stopped the service. A refused connection throws
            // SocketException, so this holds only if the stop closed the command port.
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", int.Parse(MulticastTests.Setting("MulticastCommandPort"))));
        }

        private sealed class StartableService : ContentServerService
        {
            public void Begin()
            {
                this.OnStart(null);
            }

            public void End()
            {
                this.OnStop();
            }
        }
    }
}
