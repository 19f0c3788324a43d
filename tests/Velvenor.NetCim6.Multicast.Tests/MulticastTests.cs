using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Velvenor.NetCim6.Multicast.Client;
using Velvenor.NetCim6.Multicast.Server;
using Xunit;
using ClientLogLevel = Velvenor.NetCim6.Multicast.Client.LogLevel;
using ServerLogLevel = Velvenor.NetCim6.Multicast.Server.LogLevel;

namespace Velvenor.NetCim6.Multicast.Tests
{
    /// <summary>
    /// 019's server over a package root, made from the content server's multicast settings (App.config), and 018's
    /// client made as 022's MulticastDownloadClient makes it, on loopback.
    /// </summary>
    public sealed class MulticastTests : IDisposable
    {
        private static readonly Random Random = new Random();
        private readonly string root = Path.Combine(Path.GetTempPath(), "multicast-tests-" + Guid.NewGuid().ToString("N"));
        private readonly MulticastProviderServer server;
        private readonly List<string> serverEvents = new List<string>();
        private readonly byte[] a = Bytes(300 * 1024 + 123);
        private readonly byte[] b = Bytes(200 * 1024);

        public MulticastTests()
        {
            Directory.CreateDirectory(Path.Combine(this.root, "source", "sub"));
            File.WriteAllBytes(Path.Combine(this.root, "source", "a.bin"), this.a);
            File.WriteAllBytes(Path.Combine(this.root, "source", "sub", "b.bin"), this.b);
            this.server = new MulticastProviderServer(Path.Combine(this.root, "source"), IPAddress.Parse(Setting("MulticastInterfaceIPAddress")), int.Parse(Setting("MulticastCommandPort")),
                IPAddress.Parse(Setting("MulticastSenderIPAddress")), int.Parse(Setting("MulticastSenderPort")), int.Parse(Setting("MulticastChunkSize")),
                int.Parse(Setting("MulticastSendRate")), int.Parse(Setting("MulticastTtl")), (ServerLogLevel)Enum.Parse(typeof(ServerLogLevel), Setting("MulticastLogLevel")));
            this.server.ClientRegistered += (s, e) => Add(this.serverEvents, "registered " + e.Client.IPAddress);
            this.server.ClientUnregistered += (s, e) => Add(this.serverEvents, "unregistered " + e.Client.IPAddress);
            this.server.SendFileStarted += (s, e) => Add(this.serverEvents, "send started " + e.File.RelativeFilePath);
            this.server.SendFileCompleted += (s, e) => Add(this.serverEvents, "send completed " + e.File.RelativeFilePath);
            this.server.LogMessageReceived += (s, e) => Add(this.serverEvents, e.Level + " " + e.Message);
            this.server.Start();
        }

        public void Dispose()
        {
            this.server.Stop();
            Directory.Delete(this.root, true);
        }

        [Fact]
        public void ClientReceivesTheFilesWithItsEventsInOrder()
        {
            var download = new Download(this.root, 3).Start("a.bin", @"sub\b.bin");
            var result = download.Wait();

            Assert.Equal(new[] { "a.bin", @"sub\b.bin" }, result.CompletedFiles.Select(f => f.SourceRelativeFilePath));
            Assert.Empty(result.MissingFiles);
            Assert.Equal(this.a, File.ReadAllBytes(Path.Combine(this.root, "dest", "a.bin")));
            Assert.Equal(this.b, File.ReadAllBytes(Path.Combine(this.root, "dest", "sub", "b.bin")));
            var events = download.Events;
            Assert.Equal(new[] { "started 2", "file started a.bin", "file completed a.bin ", @"file started sub\b.bin", @"file completed sub\b.bin ", "completed" }, events.Where(e => !e.Contains("progress")));
            Assert.Equal($"file progress a.bin {this.a.Length}/{this.a.Length} 100", events[events.IndexOf("file completed a.bin ") - 2]);
            Assert.Equal($"progress {this.a.Length + this.b.Length}/{this.a.Length + this.b.Length} 100", events[events.Count - 3]);
            this.WaitFor("unregistered 127.0.0.1", @"send completed sub\b.bin");
            Assert.Equal(new[] { "registered 127.0.0.1", "send started a.bin", "send completed a.bin", @"send started sub\b.bin", @"send completed sub\b.bin" },
                this.serverEvents.Where(e => e.StartsWith("registered") || e.StartsWith("send")));
        }

        [Fact]
        public void AFileTheServerLacksComesBackMissing()
        {
            var download = new Download(this.root, 3).Start("a.bin", "absent.bin");
            var result = download.Wait();

            Assert.Equal("a.bin", result.CompletedFiles.Single().SourceRelativeFilePath);
            Assert.Equal("absent.bin", result.MissingFiles.Single().SourceRelativeFilePath);
            Assert.Contains("file completed absent.bin FileNotFoundException", download.Events);
            Assert.Contains("Warning File 'absent.bin' not found.", this.serverEvents);
            Assert.False(File.Exists(Path.Combine(this.root, "dest", "absent.bin")));
        }

        [Fact]
        public void TwoClientsAtOnceBothReceiveTheFilesTheSecondAskingAgainForWhatItMissed()
        {
            var first = new Download(Path.Combine(this.root, "1"), 3).Start("a.bin", @"sub\b.bin");
            first.Progressed.Wait(10000);
            var second = new Download(Path.Combine(this.root, "2"), 3).Start("a.bin", @"sub\b.bin");

            Assert.Equal(2, first.Wait().CompletedFiles.Count);
            Assert.Equal(2, second.Wait().CompletedFiles.Count);
            foreach (var client in new[] { "1", "2" })
            {
                Assert.Equal(this.a, File.ReadAllBytes(Path.Combine(this.root, client, "dest", "a.bin")));
                Assert.Equal(this.b, File.ReadAllBytes(Path.Combine(this.root, client, "dest", "sub", "b.bin")));
            }
            Assert.True(this.serverEvents.Count(e => e == "send started a.bin") >= 2);
        }

        [Fact]
        public void AClientThatMayNotAskAgainMissesWhatItMissed()
        {
            var first = new Download(Path.Combine(this.root, "1"), 3).Start("a.bin");
            first.Progressed.Wait(10000);
            var late = new Download(Path.Combine(this.root, "2"), 0).Start("a.bin");

            Assert.Single(first.Wait().CompletedFiles);
            var result = late.Wait();
            Assert.Equal("a.bin", result.MissingFiles.Single().SourceRelativeFilePath);
            Assert.Contains("file completed a.bin IOException", late.Events);
            Assert.False(File.Exists(Path.Combine(this.root, "2", "dest", "a.bin")));
        }

        [Fact]
        public void WithoutAServerTheDownloadStillCompletesWithAllFilesMissing()
        {
            this.server.Stop();

            var result = new Download(this.root, 3).Start("a.bin", @"sub\b.bin").Wait();

            Assert.Empty(result.CompletedFiles);
            Assert.Equal(2, result.MissingFiles.Count);
        }

        private static string Setting(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        private static byte[] Bytes(int count)
        {
            var bytes = new byte[count];
            Random.NextBytes(bytes);
            return bytes;
        }

        private static void Add(List<string> events, string line)
        {
            lock (events) events.Add(line);
        }

        private void WaitFor(params string[] serverEvents)
        {
            for (int i = 0; i < 100; i++)
            {
                lock (this.serverEvents) if (!serverEvents.Except(this.serverEvents).Any()) return;
                Thread.Sleep(50);
            }
        }

        /// <summary>One DownloadFiles call of a client, its events as lines.</summary>
        private sealed class Download
        {
            public readonly List<string> Events = new List<string>();
            public readonly ManualResetEventSlim Progressed = new ManualResetEventSlim();
            private readonly ManualResetEventSlim completed = new ManualResetEventSlim();
            private readonly MulticastProviderClient client;
            private readonly string folder;
            private DownloadCompletedEventArgs result;

            public Download(string folder, int retransmissionLimit)
            {
                this.folder = folder;
                this.client = new MulticastProviderClient("127.0.0.1", int.Parse(Setting("MulticastCommandPort")), IPAddress.Any, 2000, retransmissionLimit, ClientLogLevel.Info);
                this.client.DownloadStarted += (s, e) => Add(this.Events, "started " + e.Files.Count);
                this.client.DownloadFileStarted += (s, e) => Add(this.Events, "file started " + e.File.SourceRelativeFilePath);
                this.client.DownloadFileProgressChanged += (s, e) =>
                {
                    Add(this.Events, $"file progress {e.File.SourceRelativeFilePath} {e.BytesReceived}/{e.TotalBytesToReceive} {e.ProgressPercentage}");
                    this.Progressed.Set();
                };
                this.client.DownloadProgressChanged += (s, e) => Add(this.Events, $"progress {e.BytesReceived}/{e.TotalBytesToReceive} {e.ProgressPercentage}");
                this.client.DownloadFileCompleted += (s, e) => Add(this.Events, $"file completed {e.File.SourceRelativeFilePath} {e.Exception?.GetType().Name}");
                this.client.DownloadCompleted += (s, e) =>
                {
                    Add(this.Events, "completed");
                    this.result = e;
                    this.completed.Set();
                };
            }

            public Download Start(params string[] relativePaths)
            {
                this.client.DownloadFiles(relativePaths.Select(p => new DownloadFileResourceInfo { SourceRelativeFilePath = p, DestinationAbsoluteFilePath = Path.Combine(this.folder, "dest", p) }).ToList());
                return this;
            }

            public DownloadCompletedEventArgs Wait()
            {
                Assert.True(this.completed.Wait(60000), "DownloadCompleted not raised");
                this.client.Dispose();
                return this.result;
            }
        }
    }
}
