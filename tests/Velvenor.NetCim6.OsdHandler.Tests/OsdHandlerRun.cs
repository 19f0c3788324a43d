using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using log4net.Config;
using Mono.Data.Sqlite;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.BootImageManagement;
using Velvenor.NetCim6.Common.DeploymentActionManagement;
using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.Common.Permission;
using Velvenor.NetCim6.Common.PackageManagement;
using Velvenor.NetCim6.Common.VirtualOSManagement;
using Velvenor.NetCim6.DataAccess;
using Velvenor.NetCim6.OsdHandler.BufferedLogging;
using Velvenor.NetCim6.OsdHandler.Core;
using Velvenor.NetCim6.Tests;

namespace Velvenor.NetCim6.OsdHandler.Tests
{
    /// <summary>
    /// A machine for the handler under the stand-ins: a temporary folder holds WinPE's system root, the Windows tools'
    /// log, disk 0 (folders the diskpart stand-in makes) and the content server's share, served by a static file
    /// server on 127.0.0.3:80. The central server is hosted behind the licence check (App.config), and the handler is
    /// wired as its app's OsdHandlerService.Init wires it, with the scripts beside the test.
    /// </summary>
    public abstract class OsdHandlerRun : HostedServer
    {
        protected const string ContentServerAddress = "127.0.0.3";
        private const string HandlerGroupSid = "S-1-5-21-7-7-7-1010";
        private static readonly string Stubs = FindUp("stubs");
        private static readonly string OriginalPath = Environment.GetEnvironmentVariable("PATH");
        // Mono reads the machine registry's folder once, at the first registry access of the process.
        private static readonly string Registry = Path.Combine(Path.GetTempPath(), "osd-registry-" + Process.GetCurrentProcess().Id);
        protected readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "osd-" + Guid.NewGuid().ToString("N"))).FullName;
        private Process share;

        static OsdHandlerRun()
        {
            EventHandler removeRegistry = (sender, e) =>
            {
                if (Directory.Exists(Registry))
                    Directory.Delete(Registry, true);
            };
            AppDomain.CurrentDomain.DomainUnload += removeRegistry;
            AppDomain.CurrentDomain.ProcessExit += removeRegistry;
        }

        protected OsdHandlerRun()
        {
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Stubs, "WindowsTools") + Path.PathSeparator + OriginalPath);
            Environment.SetEnvironmentVariable("PSModulePath", Stubs);
            Environment.SetEnvironmentVariable("WINDOWS_TOOLS_LOG", Path.Combine(Root, "tools.log"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Registry);
            BootWinPE();
            // WinPE's log database as the boot image tool puts it there, and the app's log configuration (App.OnStartup).
            LogDatabase(WinPELogDatabase);
            XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OsdHandler.exe.config")));
        }

        protected static string Scripts => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts");

        protected string Share => Path.Combine(Root, "share");

        protected string Disk => Path.Combine(Root, "tools.log.disk");

        /// <summary>
        /// The folder the stand-ins attach a virtual disk's volume as.
        /// </summary>
        protected string VolumeOf(string image) => Path.Combine(Disk + ".vdisk", image.Replace('/', '_').Replace('\\', '_').Replace(':', '_'));

        protected string WinPELogDatabase => Path.Combine(Root, "WinPE", "Windows", "NetCim", "Log", "OsdHandler.sdf");

        protected string ToolsLog => File.Exists(Path.Combine(Root, "tools.log")) ? File.ReadAllText(Path.Combine(Root, "tools.log")) : "";

        /// <summary>
        /// The machine runs WinPE from the RAM disk: %SystemRoot% is X:\Windows.
        /// </summary>
        protected void BootWinPE() => Boot(Path.Combine(Root, "WinPE"));

        /// <summary>
        /// The machine runs Windows from the volume of a virtual disk: %SystemDrive% is that volume.
        /// </summary>
        protected void Boot(string systemDrive)
        {
            Environment.SetEnvironmentVariable("SystemDrive", systemDrive);
            Environment.SetEnvironmentVariable("SYSTEMROOT", Directory.CreateDirectory(Path.Combine(systemDrive, "Windows")).FullName);
        }

        /// <summary>
        /// The handler as its app wires it (OsdHandlerService.Init): proxies to the server, scripts, registry, log agent.
        /// </summary>
        protected HandlerEnvironment Handler()
        {
            var factory = new NetCimServerProxyFactory(BaseAddress.Host, BaseAddress.Port, null, null);
            var fileSystemHelper = new FileSystemHelper();
            return new HandlerEnvironment
            {
                PackageAnalyser = new PackageAnalyser(fileSystemHelper, new ResourceReader(), new PackageManagerProxy(factory, 6, 5000)),
                FileSystemHelper = fileSystemHelper,
                WindowsRegistryHelper = new WindowsRegistryHelper(),
                ScriptEnvironment = new ScriptEnvironment(Scripts),
                HostRuntimeManager = new HostRuntimeManagerProxy(factory, 6, 5000),
                StorageManager = new FileSystemStorageManager(fileSystemHelper),
                TaskFactory = new Core.TaskFactory(),
                LogAgent = new LogAgent("osd", 10000, new LogManagerProxy(factory, 6, 5000)),
                NetCimServerHostName = BaseAddress.Host,
                NetCimServerPort = BaseAddress.Port
            };
        }

        /// <summary>
        /// Runs the handler in the context and returns the states it went through, the last being ClosedState.
        /// </summary>
        protected List<AbstractState> Run(ExecContext context, IHandlerEnvironment environment = null, Action<AbstractState> onStart = null)
        {
            var states = new List<AbstractState>();
            var handler = new Core.OsdHandler(environment ?? Handler());
            handler.StartState += (sender, e) => onStart?.Invoke(e.State);
            handler.StateCompleted += (sender, e) => states.Add(e.State);
            handler.Run(context);
            return states;
        }

        /// <summary>
        /// Runs the handler and gives the app's answer to the state that waits for the user, again and again until the
        /// run ends.
        /// </summary>
        protected List<AbstractState> Run<TWaiting>(ExecContext context, Action<TWaiting> answer) where TWaiting : AbstractState
        {
            var done = false;
            try
            {
                return Run(context, onStart: state =>
                {
                    if (state is TWaiting waiting)
                        Task.Run(async () => { while (!done) { answer(waiting); await Task.Delay(100); } });
                });
            }
            finally
            {
                done = true;
            }
        }

        /// <summary>
        /// The server with a host of this machine's SMBIOS GUID in a group served by the content server, whose sequence
        /// has a virtual OS package (files 001.vhd and 001g.vhd), the given deployment action and a data partition D:; the packages are
        /// distributed to the content server, whose share holds them; a default boot image; a due deployment job. The
        /// group may boot Windows natively from the netCIM volume instead of from a virtual disk.
        /// </summary>
        protected int DeploymentJob(string actionCode, bool multicast = false, bool nativeBoot = false)
        {
            Serve();
            Core.PermissionManager.AddPermissionProfile(new PermissionProfileAttributes { SID = HandlerGroupSid, Roles = Role.OsdHandler, HasAccessToAllHostGroups = true, HostGroupIDs = new int[0] });
            var attributes = new VirtualOSAttributes { Name = "Windows 10", OSVersion = OSVersion.Win10, OSArchitecture = OSArchitecture.x64 };
            var virtualOS = Core.VirtualOSManager.AddVirtualOS(attributes);
            Core.VirtualOSManager.UpdateVirtualOS(virtualOS, attributes, new[] { new VirtualOSVersionAttributes { Version = 1 } });
            PackageFiles(Core.VirtualOSManager.GetVirtualOS(virtualOS).Package.ID, ("001.vhd", 3000), ("001g.vhd", 70000));
            var action = Core.DeploymentActionManager.AddDeploymentAction(new DeploymentActionAttributes { Name = "Tag", PowerShellCodeBlock = actionCode });
            PackageFiles(Core.DeploymentActionManager.GetDeploymentAction(action).Package.ID, ("setup.txt", 10));
            var bootImage = Core.BootImageManager.AddBootImage(new BootImageAttributes { Name = "PE" }, true);
            PackageFiles(Core.BootImageManager.GetBootImage(bootImage).Package.ID, ("sources/boot.wim", 500));

            if (multicast)
            {
                // The content servers' multicast command port, and the smallest file size sent by multicast in KiB.
                Setting("MulticastCommandPort", "18710");
                Setting("MulticastMinimumFileSize", "64");
            }

            var versionID = Core.VirtualOSManager.GetVirtualOS(virtualOS).Versions.Single().ID;
            var group = GroupAttributes("Lab", new[] { ContentServer(ContentServerAddress) }, Sequence("Win10", versionID, action));
            group.NativeBootEnabled = nativeBoot;
            group.DeploymentSequenceAssignments[0].DataPartitionDriveLetter = 'D';
            group.DeploymentSequenceAssignments[0].DataPartitionSize = 20;
            var host = Host("PC-OSD", Core.HostGroupManager.AddHostGroup(group), HardwareType(), new ScriptEnvironment(Scripts).GetSMBiosGuid());
            var distribution = PackageDistributionDataAccessFactory.CreatePackageDistributionDataAccess();
            distribution.AddDistributedPackages(distribution.ListAllocatedPackages(), PackageDistributionState.Distributed);
            foreach (var package in Core.PackageManager.ListPackages().Items)
            {
                CopyFolder(Core.PackageManager.GetPackageSourcePath(package.ID), Path.Combine(Share, "netCimContent", package.ID + "_" + package.Revision));
            }

            ServeShare();
            Core.HostJobManager.CreateDeploymentJob(new DeploymentJobConfig { HostIDs = new[] { host }, Name = "Deploy", AvailableTime = DateTime.UtcNow.AddMinutes(-1), MulticastEnabled = multicast });
            return host;
        }

        /// <summary>
        /// Fills the package's folder with files of the given sizes and updates the package to its next revision.
        /// </summary>
        protected void PackageFiles(string packageID, params (string Path, int Size)[] files)
        {
            var folder = Core.PackageManager.GetPackageSourcePath(packageID);
            var random = new Random(packageID.GetHashCode());
            foreach (var file in files)
            {
                var path = Path.Combine(folder, file.Path);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var bytes = new byte[file.Size];
                random.NextBytes(bytes);
                File.WriteAllBytes(path, bytes);
            }

            Core.PackageManager.UpdatePackages(packageID);
        }

        /// <summary>
        /// The handler's log database as 032's build ships it (OsdHandler.sdf), with one row the log agent is to send
        /// when a message is given.
        /// </summary>
        protected static void LogDatabase(string path, string message = null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OsdHandler.sdf"), path);
            if (message == null)
                return;
            using (var connection = new SqliteConnection("Data Source=" + path))
            {
                connection.Open();
                using (var command = new SqliteCommand("INSERT INTO LogEntry (Date, Application, Thread, Level, Logger, Message, Exception) VALUES (@date, 'OsdHandler', '1', 'INFO', 'OsdHandlerTests', @message, '')", connection))
                {
                    command.Parameters.AddWithValue("@date", DateTime.Now.AddSeconds(-5));
                    command.Parameters.AddWithValue("@message", message);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The rows of the log database, or those of the message.
        /// </summary>
        protected static long LogRows(string path, string message = null)
        {
            using (var connection = new SqliteConnection("Data Source=" + path))
            {
                connection.Open();
                using (var command = new SqliteCommand("SELECT COUNT(*) FROM LogEntry WHERE @message IS NULL OR Message = @message", connection))
                {
                    command.Parameters.AddWithValue("@message", message);
                    return (long)command.ExecuteScalar();
                }
            }
        }

        protected static string Visited(IEnumerable<AbstractState> states) => string.Join(", ", states.Select(x => x.State));

        protected HostJobState JobState(int host, string job = "Deploy") => Core.HostJobManager.ListHostJobs(new HostJobFilter { HostID = host, Name = job }).Items.Single().State;

        /// <summary>
        /// The content server's netCimContent share: a static file server on port 80 of its own loopback address.
        /// </summary>
        private void ServeShare()
        {
            share = Process.Start(new ProcessStartInfo("python3", $"-m http.server --bind {ContentServerAddress} 80 --directory \"{Share}\"") { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            share.BeginErrorReadLine();
            share.BeginOutputReadLine();
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient(ContentServerAddress, 80))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }

            throw new InvalidOperationException("The content server's share did not start.");
        }

        private static void CopyFolder(string source, string target)
        {
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(target, file.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
        }

        private static string FindUp(string name)
        {
            for (var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); folder != null; folder = folder.Parent)
            {
                if (Directory.Exists(Path.Combine(folder.FullName, name)))
                    return Path.Combine(folder.FullName, name);
            }

            throw new DirectoryNotFoundException(name);
        }

        public override void Dispose()
        {
            if (share != null && !share.HasExited)
            {
                share.Kill();
                share.WaitForExit();
            }

            log4net.LogManager.GetRepository().ResetConfiguration();
            base.Dispose();
            Directory.Delete(Root, true);
        }
    }
}
