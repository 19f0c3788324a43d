/*
 * Builds test data for a NetCim server core. Static helpers make an AppConfig from the
 * NetCimEntities connection string, make a licence with host and content-server counts and the
 * core assembly's version, and put a core into a NetCimServer's private serverCore field by
 * reflection. The instance helpers need Core set first: they add rows through its managers and
 * return the new IDs. When no ID is passed in, they create the rows a row depends on: a host group
 * gets a content server and a deployment sequence, and that sequence gets a virtual OS version.
 * NicName and Setting go straight to the data access layer and the entity context instead.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Reflection;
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
using Velvenor.NetCim6.Core;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Tests
{
    /// <summary>
    /// Rows made through the managers of a ServerCore built behind the licence check with a licence the test makes.
    /// </summary>
    public abstract class CoreRows
    {
        /// <summary>
        /// Every instance helper goes through this field, so a test must set it before calling any
        /// of them; while it is null they throw NullReferenceException.
        /// </summary>
        internal ServerCore Core;

        /// <summary>
        /// Needs a NetCimEntities entry in the test's config file; without one, the
        /// ConnectionStrings indexer gives null and reading ConnectionString throws.
        /// </summary>
        internal static AppConfig TestConfig(string packageRootPath) =>
            new AppConfig { NetCimVersion = "6.0", PackageRootPath = packageRootPath, NetCimEntitiesConnectionString = ConfigurationManager.ConnectionStrings["NetCimEntities"].ConnectionString };

        /// <summary>
        /// A major of 0 means the core assembly's own major version, and any other value replaces
        /// it, so a test can make a licence for another major version; the minor version is always
        /// the assembly's.
        /// </summary>
        internal static LicenseInfo License(int hosts = 10, int contentServers = 5, bool valid = true, int major = 0)
        {
            var version = typeof(ServerCore).Assembly.GetName().Version;
            // The licence starts at today's UTC date and ends 30 days later; valid false only sets
            // IsValid and leaves every other field as for a good licence.
            return new LicenseInfo { Customer = "Test", EditionType = EditionType.Standard, LicenseStart = DateTime.UtcNow.Date, LicenseEnd = DateTime.UtcNow.Date.AddDays(30), NumHosts = hosts, NumContentServers = contentServers, MajorVersionNumber = major == 0 ? version.Major : major, MinorVersionNumber = version.Minor, IsValid = valid };
        }

        /// <summary>
        /// The server serves the given core, as if Start had picked it by the licence.
        /// </summary>
        internal static void SetCore(NetCimServer server, IServerCore core) =>
            typeof(NetCimServer).GetField("serverCore", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(server, core);

        /// <summary>
        /// Grants the SID the Administrator role over all host groups, so the list of host group
        /// IDs is left empty.
        /// </summary>
        internal void Administrator(string sid) =>
            Core.PermissionManager.AddPermissionProfile(new PermissionProfileAttributes { SID = sid, Roles = Role.Administrator, HasAccessToAllHostGroups = true, HostGroupIDs = new int[0] });

        internal int ContentServer(string name = "localhost") =>
            Core.ContentServerManager.AddContentServer(new ContentServerAttributes { InternalName = name });

        internal int VirtualOSVersion(string name = "Windows 10")
        {
            // The same attributes are passed to the update so that only the version list changes.
            var attributes = new VirtualOSAttributes { Name = name, OSVersion = OSVersion.Win10, OSArchitecture = OSArchitecture.x64 };
            var id = Core.VirtualOSManager.AddVirtualOS(attributes);
            // Gives the OS exactly one version, numbered 1, and returns that version's ID, not the
            // OS's ID; Single throws if the OS ends up with any other number of versions.
            Core.VirtualOSManager.UpdateVirtualOS(id, attributes, new[] { new VirtualOSVersionAttributes { Version = 1 } });
            return Core.VirtualOSManager.GetVirtualOS(id).Versions.Single().ID;
        }

        /// <summary>
        /// The action's PowerShell block writes the action's own name, e.g. Action("Format") gets
        /// "Write-Output Format".
        /// </summary>
        internal int Action(string name) =>
            Core.DeploymentActionManager.AddDeploymentAction(new DeploymentActionAttributes { Name = name, PowerShellCodeBlock = "Write-Output " + name });

        /// <summary>
        /// Each sequence gets one text variable, Domain with the value example, and the action IDs
        /// in the order given.
        /// </summary>
        internal int Sequence(string name, int virtualOSVersionID, params int[] actionIDs) =>
            Core.DeploymentSequenceManager.AddDeploymentSequence(new DeploymentSequenceAttributes { Name = name, VirtualOSVersionID = virtualOSVersionID, Variables = new UniqueNamingList<AbstractVariable> { new TextVariable("Domain", "example") }, DeploymentActionIDs = actionIDs.ToList() });

        /// <summary>
        /// A host group served by the given content servers (a new one when none is given) with the
        /// given deployment sequence (a new one when none is given).
        /// </summary>
        internal HostGroupAttributes GroupAttributes(string name = "Group", int[] contentServerIDs = null, int sequenceID = 0) =>
            new HostGroupAttributes
            {
                Name = name,
                HostPassword = new HashValue { NewValue = "secret", OverwriteExistingValue = true },
                ContentServerIDs = (contentServerIDs ?? new[] { ContentServer(name.ToLower() + ".cs") }).ToList(),
                DeploymentSequenceAssignments = new List<DeploymentSequenceAssignment> { new DeploymentSequenceAssignment { DeploymentSequenceID = sequenceID > 0 ? sequenceID : Sequence(name + " sequence", VirtualOSVersion(name + " OS")) } }
            };

        /// <summary>
        /// GroupAttributes is evaluated before AddHostGroup, so with the defaults and name "Group"
        /// it first adds a content server "group.cs" and a sequence "Group sequence" on an OS
        /// "Group OS"; those rows stay even if adding the group then fails.
        /// </summary>
        internal int HostGroup(string name = "Group", int[] contentServerIDs = null, int sequenceID = 0) =>
            Core.HostGroupManager.AddHostGroup(GroupAttributes(name, contentServerIDs, sequenceID));

        internal int HardwareType(string name = "Hardware") =>
            Core.HardwareTypeManager.AddHardwareType(new HardwareTypeAttributes { Name = name });

        /// <summary>
        /// Without a biosGuid, each host gets a new random GUID, so hosts made this way don't share
        /// one.
        /// </summary>
        internal int Host(string name, int hostGroupID, int hardwareTypeID, Guid? biosGuid = null) =>
            Core.HostManager.AddHost(new HostAttributes { Name = name, BiosGuid = biosGuid ?? Guid.NewGuid(), HostGroupID = hostGroupID, HardwareTypeID = hardwareTypeID });

        internal static NetworkInterfaceAttributes Nic(string name, string mac, string ip) => new NetworkInterfaceAttributes
        {
            Name = name,
            MacAddress = new MacAddress(mac),
            Configurations = new[] { new IPConfiguration { Address = IPAddress.Parse(ip), SubnetMask = IPAddress.Parse("255.255.255.0") } }
        };

        /// <summary>
        /// The name of the host's one network interface, read past the permission checks.
        /// </summary>
        internal static string NicName(int hostID) =>
            NetworkInterfaceDataAccessFactory.CreateNetworkInterfaceDataAccess(PermissionDataAccessFactory.CreateOpenRuntimePermissionReader())
                .ListNetworkInterfaces(new NetworkInterfaceFilter { HostIDs = new List<int> { hostID } }).Items.Single().Name;

        /// <summary>
        /// Sets the value of the configuration entry the database script seeded under that name.
        /// </summary>
        internal static void Setting(string name, string value, bool readOnly = false)
        {
            using (var context = Velvenor.NetCim6.Entities.EntitiesFactory.CreateNetCimEntities())
            {
                // Single throws when no setting, or more than one, has that name.
                var setting = context.Setting.Single(x => x.Name == name);
                setting.Value = value;
                // readOnly defaults to false, so setting a value without it also makes a read-only
                // entry writable.
                setting.IsReadOnly = readOnly;
                // Saves before the context is disposed; without this the change would be lost.
                context.SaveChanges();
            }
        }
    }
}
