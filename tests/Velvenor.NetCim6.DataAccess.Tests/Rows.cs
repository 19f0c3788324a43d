/*
 * Base class for the database tests. Each test instance creates a TestDatabase and disposes it
 * afterwards, and static helpers add rows through the data-access factories and return the new
 * IDs. The helpers feed one another: Package supplies the package for virtual OSes, actions and
 * driver collections; VirtualOSVersion and Action feed Sequence; Sequence and ContentServer feed
 * Group; Group and HardwareType feed Host. World chains them into one connected set of rows, and
 * Sql sets values the data access offers no call for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.ContentServerManagement;
using Velvenor.NetCim6.Common.DeploymentActionManagement;
using Velvenor.NetCim6.Common.DeploymentSequenceManagement;
using Velvenor.NetCim6.Common.DriverCollectionManagement;
using Velvenor.NetCim6.Common.HardwareTypeManagement;
using Velvenor.NetCim6.Common.HostGroupManagement;
using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.Common.LogManagement;
using Velvenor.NetCim6.Common.VirtualOSManagement;
using Velvenor.NetCim6.Tests;
using Xunit;
using E = Velvenor.NetCim6.Entities;

namespace Velvenor.NetCim6.DataAccess.Tests
{
    /// <summary>
    /// Each test gets its own database; the rows it needs are made through the factories.
    /// </summary>
    public abstract class Rows : IDisposable
    {
        /// <summary>
        /// Made per instance, and xUnit creates a new instance for each test, so every test starts
        /// on its own database; Dispose releases it.
        /// </summary>
        private readonly TestDatabase database = new TestDatabase();
        /// <summary>
        /// Static, so it is not reset with the database and keeps rising across all tests in the
        /// run; this keeps each generated package ID different.
        /// </summary>
        private static int packageNumber;
        /// <summary>
        /// Passed to every factory that takes a runtime permission reader.
        /// </summary>
        protected static readonly IRuntimePermissionReader Open = PermissionDataAccessFactory.CreateOpenRuntimePermissionReader();

        public void Dispose() => database.Dispose();

        /// <summary>
        /// Writes arrays inline; the element type comes from the arguments or is given explicitly,
        /// as in A&lt;AbstractVariable&gt;.
        /// </summary>
        protected static T[] A<T>(params T[] items) => items;

        /// <summary>
        /// The job is available at once (current UTC time) and always has the Deployment type.
        /// </summary>
        protected static HostJob Job(int hostID, string name) => new HostJob { HostID = hostID, Name = name, Type = HostJobType.Deployment, AvailableTime = DateTime.UtcNow };

        /// <summary>
        /// daysAgo moves LogTime back, e.g. 6 gives a time six days before now, so cleanup tests
        /// can place entries at chosen ages.
        /// </summary>
        protected static LogEntryAttributes Log(string level, string logger, string message, int daysAgo) =>
            new LogEntryAttributes { LogTime = DateTime.UtcNow.AddDays(-daysAgo), LogLevelName = level, Application = "netCIM", Logger = logger, Message = message };

        /// <summary>
        /// One descending ordering on the given property, wrapped in an array.
        /// </summary>
        protected static OrderDefinition<T>[] By<T>(T property) => A(new OrderDefinition<T> { PropertyName = property, SortOrder = SortOrder.Descending });

        /// <summary>Checks the counts of a listing and the name of the one item of its page.</summary>
        protected static void Page<T>(ListResult<T> result, int total, int filtered, Func<T, string> name, string expected)
        {
            // Both counts are compared as one tuple, so a failure shows the pair.
            Assert.Equal((total, filtered), (result.NumItemsTotal, result.NumItemsFiltered));
            // Assert.Single fails unless the page holds exactly one item and returns that item for
            // the name check.
            Assert.Equal(expected, name(Assert.Single(result.Items)));
        }

        protected static void Sql(string sql, params object[] values)
        {
            // Values are bound to the {0}, {1} placeholders of the SQL; the context is disposed
            // once the command has run.
            using (var context = E.EntitiesFactory.CreateNetCimEntities()) context.Database.ExecuteSqlCommand(sql, values);
        }

        protected static string Package()
        {
            // Pre-increment makes the first ID "000001"; X6 gives six uppercase hex digits, e.g.
            // 26 becomes "00001A".
            var id = (++packageNumber).ToString("X6");
            // The package is registered before any row refers to its ID.
            PackageDataAccessFactory.CreatePackageDataAccess().AddPackages(A(id));
            return id;
        }

        protected static int HardwareType(string name) =>
            HardwareTypeDataAccessFactory.CreateHardwareTypeDataAccess(Open).AddHardwareType(new HardwareTypeAttributes { Name = name });

        /// <summary>A Windows 10 x64 virtual OS with versions 1 and 2; returns the ID of version 2.</summary>
        protected static int VirtualOSVersion(string name = "Win10")
        {
            var access = VirtualOSDataAccessFactory.CreateVirtualOSDataAccess();
            var attributes = new VirtualOSAttributes { Name = name, OSVersion = OSVersion.Win10, OSArchitecture = OSArchitecture.x64 };
            // Each virtual OS gets a fresh package of its own.
            int id = access.AddVirtualOS(attributes, Package());
            // Versions are added through an update of the same attributes, not by AddVirtualOS;
            // the out value is discarded.
            access.UpdateVirtualOS(id, attributes, A(new VirtualOSVersionAttributes { Version = 1 }, new VirtualOSVersionAttributes { Version = 2 }), null, out _);
            // The ID of version 2 is only known after reading the virtual OS back.
            return access.GetVirtualOS(id).Versions.Single(x => x.Version == 2).ID;
        }

        protected static int Action(string name) =>
            DeploymentActionDataAccessFactory.CreateDeploymentActionDataAccess().AddDeploymentAction(new DeploymentActionAttributes { Name = name, PowerShellCodeBlock = "hostname" }, Package());

        protected static DeploymentSequenceAttributes SequenceAttributes(string name, int versionID, params int[] actionIDs)
        {
            // The list holds one variable of each kind: text, bool and option, where "en" is the
            // default of the two options.
            var variables = new UniqueNamingList<AbstractVariable>();
            variables.AddRange(A<AbstractVariable>(new TextVariable("Domain", "lab"), new BoolVariable("Join", true),
                new OptionVariable("Lang", new Option("de"), new Option("en") { IsDefault = true })));
            return new DeploymentSequenceAttributes { Name = name, VirtualOSVersionID = versionID, UnattendXml = "<unattend/>", Variables = variables, DeploymentActionIDs = actionIDs };
        }

        protected static int Sequence(string name, int versionID, params int[] actionIDs) =>
            DeploymentSequenceDataAccessFactory.CreateDeploymentSequenceDataAccess(Open).AddDeploymentSequence(SequenceAttributes(name, versionID, actionIDs));

        protected static int ContentServer(string name) =>
            ContentServerDataAccessFactory.CreateContentServerDataAccess().AddContentServer(new ContentServerAttributes { InternalName = name, ExternalName = name });

        /// <summary>
        /// A missing ID becomes an empty array rather than null; a given sequence always gets
        /// prefix "x-", drive D and partition size 20.
        /// </summary>
        protected static HostGroupAttributes GroupAttributes(string name, int? sequenceID, int? contentServerID) => new HostGroupAttributes
        {
            Name = name,
            BootMenuTimeout = 5,
            HostPassword = new HashValue { NewValue = "secret", OverwriteExistingValue = true },
            ContentServerIDs = contentServerID.HasValue ? A(contentServerID.Value) : new int[0],
            DeploymentSequenceAssignments = sequenceID.HasValue
                ? A(new DeploymentSequenceAssignment { DeploymentSequenceID = sequenceID.Value, HostNamePrefix = "x-", DataPartitionDriveLetter = 'D', DataPartitionSize = 20 })
                : new DeploymentSequenceAssignment[0]
        };

        /// <summary>Added empty, then updated: the way the server stores a group's assignments.</summary>
        protected static int Group(string name, int? sequenceID = null, int? contentServerID = null)
        {
            var access = HostGroupDataAccessFactory.CreateHostGroupDataAccess(Open);
            // With both IDs null this stores the group without sequences or content servers; the
            // update then brings the requested ones.
            int id = access.AddHostGroup(GroupAttributes(name, null, null));
            access.UpdateHostGroup(id, GroupAttributes(name, sequenceID, contentServerID));
            return id;
        }

        protected static int Host(string name, int groupID, int hardwareTypeID, params VariableAllocation[] variables) =>
            HostDataAccessFactory.CreateHostDataAccess(Open).AddHost(new HostAttributes { Name = name, BiosGuid = Guid.NewGuid(), HostGroupID = groupID, HardwareTypeID = hardwareTypeID, VariableAllocations = variables });

        protected static void Nic(int hostID, string mac, string address)
        {
            NetworkInterfaceDataAccessFactory.CreateNetworkInterfaceDataAccess(Open).SaveNetworkInterfaces(A<INetworkInterfaceAttributes>(new NetworkInterfaceAttributes
            {
                HostID = hostID, Name = "eth0", MacAddress = new MacAddress(mac),
                Configurations = A(new IPConfiguration { Address = IPAddress.Parse(address), SubnetMask = IPAddress.Parse("255.255.255.0") })
            }));
        }

        /// <summary>
        /// Win10 x64, the same OS and architecture as VirtualOSVersion, with its own package.
        /// </summary>
        protected static int DriverCollection(int hardwareTypeID) =>
            DriverCollectionDataAccessFactory.CreateDriverCollectionDataAccess().AddDriverCollection(new DriverCollectionAttributes { HardwareTypeID = hardwareTypeID, OSVersion = OSVersion.Win10, OSArchitecture = OSArchitecture.x64 }, Package());

        /// <summary>
        /// A host PC01 (hardware HW1) in group G1, which deploys sequence S1 (action A1 on the
        /// Win10 version 2) from content server CS1, and a driver collection for HW1.
        /// </summary>
        protected class World
        {
            /// <summary>
            /// Field initializers run in order before the constructor body, so hardware type,
            /// version, action and content server already exist when the constructor uses them.
            /// </summary>
            public int HardwareType = HardwareType("HW1"), Version = VirtualOSVersion(), Action = Action("A1"), ContentServer = ContentServer("CS1"), Sequence, Group, Host, DriverCollection;

            public World(params AbstractVariable[] hostValues)
            {
                Sequence = Sequence("S1", Version, Action);
                Group = Group("G1", Sequence, ContentServer);
                // Each given value is allocated to the host for sequence S1.
                Host = Host("PC01", Group, HardwareType, hostValues.Select(x => new VariableAllocation { DeploymentSequenceID = Sequence, Variable = x }).ToArray());
                // The driver collection targets HW1, the host's hardware type.
                DriverCollection = DriverCollection(HardwareType);
            }
        }
    }
}
