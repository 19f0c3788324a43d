using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.PackageManagement;
using Velvenor.NetCim6.ContentServer.Wcf;
using Velvenor.NetCim6.Tests;
using Xunit;

// Mono finds the contract of a "*" client endpoint by name in the loaded assemblies, in load order, reading all types
// of each; Core's WIF-based classes can't be read under Mono. This forwarder answers before Core is reached.
[assembly: TypeForwardedTo(typeof(IWcfNetCimServer))]

namespace Velvenor.NetCim6.ContentServer.Tests
{
    /// <summary>
    /// The server hosted behind the licence check (App.config BaseAddress), its package share served by the static
    /// file stand-in at http://127.0.0.2/netcimsource/ over the server's package root, and the content server
    /// started by its own service (App.config: 127.0.0.4, PackageRootPath).
    /// </summary>
    public abstract class ContentServerTest : HostedServer
    {
        protected const string Name = "127.0.0.4";
        protected static readonly string Root = ConfigurationManager.AppSettings["PackageRootPath"];
        private readonly string shareRoot = Path.Combine(Path.GetTempPath(), "netcim-content-share-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> requests = new List<string>();
        private Process share;
        private Service contentServer;

        protected ContentServerTest()
        {
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
            Directory.CreateDirectory(Root);
            Serve();
        }

        /// <summary>
        /// The paths the share was asked for, in order.
        /// </summary>
        protected string[] Requests
        {
            get { lock (requests) return requests.ToArray(); }
        }

        protected void StartShare()
        {
            Directory.CreateDirectory(shareRoot);
            Process.Start("ln", $"-s {db.Folder} {Path.Combine(shareRoot, "netcimsource")}").WaitForExit();
            share = new Process { StartInfo = new ProcessStartInfo("python3", $"-u -m http.server --bind 127.0.0.2 80 --directory {shareRoot}") { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true } };
            share.ErrorDataReceived += (s, e) =>
            {
                var start = e.Data?.IndexOf("\"GET /netcimsource/") ?? -1;
                if (start >= 0)
                    lock (requests) requests.Add(e.Data.Substring(start + 19, e.Data.IndexOf(' ', start + 5) - start - 19));
            };
            share.Start();
            share.BeginErrorReadLine();
            WaitFor(() => { try { using (new TcpClient("127.0.0.2", 80)) return true; } catch (SocketException) { return false; } });
        }

        protected void StartContentServer()
        {
            contentServer = new Service();
            contentServer.Start();
        }

        protected void StopContentServer()
        {
            contentServer?.Stop();
            contentServer = null;
        }

        /// <summary>
        /// A package on the server holding the given files (path, text), at revision 1.
        /// </summary>
        protected string Package(params string[] files)
        {
            var id = Core.PackageManager.CreatePackage();
            WriteFiles(id, files);
            Core.PackageManager.UpdatePackages(id);
            return id;
        }

        protected void WriteFiles(string id, params string[] files)
        {
            for (int i = 0; i < files.Length; i += 2)
            {
                var path = Path.Combine(Core.PackageManager.GetPackageSourcePath(id), files[i]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, files[i + 1]);
            }
        }

        protected DistributedPackage Distribution(string packageID) =>
            Core.PackageDistributionManager.ListDistributedPackages(new DistributedPackageFilter { PackageIDs = new[] { packageID } }).Items.SingleOrDefault();

        protected void WaitForState(string packageID, PackageDistributionState state, int seconds = 30) =>
            WaitFor(() => Distribution(packageID)?.State == state, seconds);

        protected static string Local(string folder, string path) => File.ReadAllText(Path.Combine(Root, folder, path));

        protected static void WaitFor(Func<bool> condition, int seconds = 30)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "Timed out");
                Thread.Sleep(100);
            }
        }

        public override void Dispose()
        {
            StopContentServer();
            if (share != null && !share.HasExited)
                share.Kill();
            share?.WaitForExit();
            base.Dispose();
            if (Directory.Exists(shareRoot))
                Directory.Delete(shareRoot, true);
        }

        private class Service : ContentServerService
        {
            public void Start() => OnStart(null);

            public new void Stop() => OnStop();
        }
    }
}
