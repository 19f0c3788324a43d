using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.ContentServerManagement;
using Velvenor.NetCim6.Common.DeploymentActionManagement;
using Velvenor.NetCim6.Common.DeploymentSequenceManagement;
using Velvenor.NetCim6.Common.HardwareTypeManagement;
using Velvenor.NetCim6.Common.HostGroupManagement;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.Common.Licensing;
using Velvenor.NetCim6.Common.Permission;
using Velvenor.NetCim6.Common.VirtualOSManagement;
using Velvenor.NetCim6.Tests;
using Xunit;

namespace Velvenor.NetCim6.Core.Tests
{
    /// <summary>
    /// A fresh database and a ServerCore built behind the licence check with a licence the test
    /// makes. The caller is an administrator with access to all host groups unless a test changes it.
    /// </summary>
    public abstract class CoreTest : IDisposable
    {
        public const string AdminSid = "S-1-5-21-7-7-7-500";
        internal static ClaimsPrincipal Caller;
        internal readonly TestDatabase Db = new TestDatabase();
        internal readonly AppConfig Config;
        internal readonly ServerCore Core;

        private static readonly MemoryAppender Appender = new MemoryAppender { Threshold = Level.Info };

        static CoreTest()
        {
            ClaimsPrincipal.ClaimsPrincipalSelector = () => Caller;
            BasicConfigurator.Configure(Appender);
        }

        protected CoreTest()
        {
            Caller = Principal(AdminSid);
            Appender.Clear();
            Config = new AppConfig { NetCimVersion = "6.0", PackageRootPath = Directory.CreateDirectory(Path.Combine(Db.Folder, "Packages")).FullName, NetCimEntitiesConnectionString = ConfigurationManager.ConnectionStrings["NetCimEntities"].ConnectionString };
            Core = new ServerCore(Config, License());
            Core.PermissionManager.AddPermissionProfile(new PermissionProfileAttributes { SID = AdminSid, Roles = Role.Administrator, HasAccessToAllHostGroups = true, HostGroupIDs = new int[0] });
        }

        internal static ClaimsPrincipal Principal(string sid) =>
            new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, sid), new Claim(ClaimTypes.PrimarySid, sid) }, "test"));

        internal static LicenseInfo License(int hosts = 10, int contentServers = 5, bool valid = true, int major = 0)
        {
            var version = typeof(ServerCore).Assembly.GetName().Version;
            return new LicenseInfo { Customer = "Test", EditionType = EditionType.Standard, LicenseStart = DateTime.UtcNow.Date, LicenseEnd = DateTime.UtcNow.Date.AddDays(30), NumHosts = hosts, NumContentServers = contentServers, MajorVersionNumber = major == 0 ? version.Major : major, MinorVersionNumber = version.Minor, IsValid = valid };
        }

        internal int ContentServer(string name = "localhost") =>
            Core.ContentServerManager.AddContentServer(new ContentServerAttributes { InternalName = name });

        internal int VirtualOSVersion(string name = "Windows 10")
        {
            var attributes = new VirtualOSAttributes { Name = name, OSVersion = OSVersion.Win10, OSArchitecture = OSArchitecture.x64 };
            var id = Core.VirtualOSManager.AddVirtualOS(attributes);
            Core.VirtualOSManager.UpdateVirtualOS(id, attributes, new[] { new VirtualOSVersionAttributes { Version = 1 } });
            return Core.VirtualOSManager.GetVirtualOS(id).Versions.Single().ID;
        }

        internal int Action(string name) =>
            Core.DeploymentActionManager.AddDeploymentAction(new DeploymentActionAttributes { Name = name, PowerShellCodeBlock = "Write-Output " + name });

        internal int Sequence(string name, int virtualOSVersionID, params int[] actionIDs) =>
            Core.DeploymentSequenceManager.AddDeploymentSequence(new DeploymentSequenceAttributes { Name = name, VirtualOSVersionID = virtualOSVersionID, Variables = new UniqueNamingList<AbstractVariable> { new TextVariable("Domain", "example") }, DeploymentActionIDs = actionIDs.ToList() });

        /// <summary>
        /// A host group served by the given content servers (a new one when none is given) with the
        /// given deployment sequence (a new one when none is given).
        /// </summary>
        internal int HostGroup(string name = "Group", int[] contentServerIDs = null, int sequenceID = 0) =>
            Core.HostGroupManager.AddHostGroup(new HostGroupAttributes
            {
                Name = name,
                HostPassword = new HashValue { NewValue = "secret", OverwriteExistingValue = true },
                ContentServerIDs = (contentServerIDs ?? new[] { ContentServer(name.ToLower() + ".cs") }).ToList(),
                DeploymentSequenceAssignments = new List<DeploymentSequenceAssignment> { new DeploymentSequenceAssignment { DeploymentSequenceID = sequenceID > 0 ? sequenceID : Sequence(name + " sequence", VirtualOSVersion(name + " OS")) } }
            });

        internal int HardwareType(string name = "Hardware") =>
            Core.HardwareTypeManager.AddHardwareType(new HardwareTypeAttributes { Name = name });

        internal int Host(string name, int hostGroupID, int hardwareTypeID, Guid? biosGuid = null) =>
            Core.HostManager.AddHost(new HostAttributes { Name = name, BiosGuid = biosGuid ?? Guid.NewGuid(), HostGroupID = hostGroupID, HardwareTypeID = hardwareTypeID });

        internal static bool Logged(string message) => Appender.GetEvents().Any(x => x.RenderedMessage == message);

        internal static void WaitFor(Func<bool> condition)
        {
            for (var i = 0; !condition(); i++)
            {
                Assert.True(i < 100, "Timed out");
                Thread.Sleep(100);
            }
        }

        internal static void Setting(string name, string value, bool readOnly = false)
        {
            using (var context = Entities.EntitiesFactory.CreateNetCimEntities())
            {
                context.Setting.Add(new Entities.Setting { Name = name, Value = value, IsReadOnly = readOnly });
                context.SaveChanges();
            }
        }

        public void Dispose()
        {
            Core.Stop();
            Core.Dispose();
            Db.Dispose();
        }
    }
}
