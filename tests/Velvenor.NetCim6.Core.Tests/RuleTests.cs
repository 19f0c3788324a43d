/*
 * Checks that the core managers refuse bad requests with NetCimBusinessException error codes, and
 * that licence checks refuse an expired, wrong-version or exceeded licence. Each theory maps an
 * entity name to a lambda in a dictionary and runs only the one its case picks, so all cases of a
 * theory share one setup. Rows come from CoreTest helpers such as Host, HostGroup and License.
 * Each refusal is checked through AssertRefused, which compares the error code rather than the
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.BootImageManagement;
using Velvenor.NetCim6.Common.ConfigManagement;
using Velvenor.NetCim6.Common.ContentServerManagement;
using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.Common.Licensing;
using Velvenor.NetCim6.Common.SystemActionManagement;
using Velvenor.NetCim6.Common.VirtualOSManagement;
using Velvenor.NetCim6.DataAccess;
using Xunit;

namespace Velvenor.NetCim6.Core.Tests
{
    /// <summary>
    /// The rules the jobs rest on: validation refusals with their error codes and the licence.
    /// </summary>
    [Trait("Category", "Database")]
    public class RuleTests : CoreTest
    {
        /// <summary>
        /// Id 0 is paired with Invalid codes, and ids 9 and 99, for which this test creates no row,
        /// with Unknown codes. Not every entity is tried with both kinds of id.
        /// </summary>
        [Theory]
        [InlineData("Host", 0, "InvalidHostID")]
        [InlineData("Host", 9, "UnknownHostID")]
        [InlineData("HostGroup", 9, "UnknownHostGroupID")]
        [InlineData("HardwareType", 0, "InvalidHardwareTypeID")]
        [InlineData("BootImage", 9, "UnknownBootImageID")]
        [InlineData("DeploymentSequence", 9, "UnknownDeploymentSequenceID")]
        [InlineData("SystemAction", 0, "InvalidSystemActionID")]
        [InlineData("VirtualOS", 0, "InvalidVirtualOSID")]
        [InlineData("VirtualOS", 9, "UnknownVirtualOSID")]
        [InlineData("ContentServer", 9, "UnknownContentServerID")]
        [InlineData("ConfigEntry", 99, "UnknownConfigEntryID")]
        [InlineData("PermissionProfile", 0, "InvalidPermissionProfileID")]
        public void Get_RefusesInvalidAndUnknownIDs(string entity, int id, string errorCode)
        {
            // Building the dictionary calls nothing: each lambda captures id, and only the
            // looked-up entry runs. An entity name missing from the dictionary would fail with
            // KeyNotFoundException rather than with an assertion.
            var get = new Dictionary<string, Action>
            {
                ["Host"] = () => Core.HostManager.GetHost(id),
                ["HostGroup"] = () => Core.HostGroupManager.GetHostGroup(id),
                ["HardwareType"] = () => Core.HardwareTypeManager.GetHardwareType(id),
                ["BootImage"] = () => Core.BootImageManager.GetBootImage(id),
                ["DeploymentSequence"] = () => Core.DeploymentSequenceManager.GetDeploymentSequence(id),
                ["SystemAction"] = () => Core.SystemActionManager.GetSystemAction(id),
                ["VirtualOS"] = () => Core.VirtualOSManager.GetVirtualOS(id),
                ["ContentServer"] = () => Core.ContentServerManager.GetContentServer(id),
                ["ConfigEntry"] = () => Core.ConfigManager.GetConfigEntry(id),
                ["PermissionProfile"] = () => Core.PermissionManager.GetPermissionProfile(id),
            };
            AssertRefused(errorCode, get[entity]);
        }

        /// <summary>
        /// Each case adds one entity and then repeats the same add, expecting the second add to be
        /// refused. For content servers the clashing field is InternalName.
        /// </summary>
        [Theory]
        [InlineData("HardwareType", "HardwareTypeNameAlreadyExists")]
        [InlineData("BootImage", "BootImageNameAlreadyExists")]
        [InlineData("DeploymentAction", "DeploymentActionNameAlreadyExists")]
        [InlineData("SystemAction", "SystemActionNameAlreadyExists")]
        [InlineData("VirtualOS", "VirtualOSNameAlreadyExists")]
        [InlineData("ContentServer", "ContentServerInternalNameAlreadyExists")]
        [InlineData("Host", "HostNameAlreadyExists")]
        public void Add_RefusesANameThatExists(string entity, string errorCode)
        {
            // The Host case needs an existing group and hardware type. Desk differs from Note, so
            // it does not clash with the HardwareType case.
            int group = HostGroup("Lab"), hardware = HardwareType("Desk");
            var add = new Dictionary<string, Action>
            {
                ["HardwareType"] = () => HardwareType("Note"),
                ["BootImage"] = () => Core.BootImageManager.AddBootImage(new BootImageAttributes { Name = "PE" }),
                ["DeploymentAction"] = () => Action("Setup"),
                ["SystemAction"] = () => Core.SystemActionManager.AddSystemAction(new SystemActionAttributes { Name = "Boot", PowerShellCodeBlock = "Restart-Computer" }),
                ["VirtualOS"] = () => VirtualOSVersion("Win"),
                ["ContentServer"] = () => ContentServer("CS"),
                ["Host"] = () => Host("PC", group, hardware),
            };
            // The first call must succeed, because it creates the row that the second call
            // collides with.
            add[entity]();
            AssertRefused(errorCode, add[entity]);
        }

        /// <summary>
        /// One setup puts every listed entity in use at the same time, so each case's delete has
        /// something that blocks it.
        /// </summary>
        [Theory]
        [InlineData("HostGroup", "HostGroupContainsHosts")]
        [InlineData("HardwareType", "HardwareTypeIsAssignedToHosts")]
        [InlineData("DeploymentSequence", "DeploymentSequenceIsAssignedToHostGroup")]
        [InlineData("DeploymentAction", "DeploymentActionIsAssignedToDeploymentSequence")]
        [InlineData("ContentServer", "ContentServerIsAssignedToHostGroup")]
        public void Delete_RefusesWhatIsInUse(string entity, string errorCode)
        {
            // The action sits in the sequence, and the sequence and content server are assigned to
            // the group. The host holds both the group and the hardware type, which gives one
            // dependant for each of the five deletes.
            var action = Action("Setup");
            var sequence = Sequence("Office", VirtualOSVersion(), action);
            var server = ContentServer("cs1");
            var group = HostGroup("Lab", new[] { server }, sequence);
            var hardware = HardwareType();
            Host("PC", group, hardware);
            var delete = new Dictionary<string, Action>
            {
                ["HostGroup"] = () => Core.HostGroupManager.DeleteHostGroup(group),
                ["HardwareType"] = () => Core.HardwareTypeManager.DeleteHardwareTypes(hardware),
                ["DeploymentSequence"] = () => Core.DeploymentSequenceManager.DeleteDeploymentSequence(sequence),
                ["DeploymentAction"] = () => Core.DeploymentActionManager.DeleteDeploymentAction(action),
                ["ContentServer"] = () => Core.ContentServerManager.DeleteContentServer(server),
            };
            AssertRefused(errorCode, delete[entity]);
        }

        /// <summary>
        /// Covers four separate rules in turn: version numbering, job state, read-only settings,
        /// and package ids and revisions.
        /// </summary>
        [Fact]
        public void StateAndContentRules_AreEnforced()
        {
            var attributes = new VirtualOSAttributes { Name = "Win", OSVersion = OSVersion.Win10, OSArchitecture = OSArchitecture.x64 };
            var os = Core.VirtualOSManager.AddVirtualOS(attributes);
            // Versions 1 and 3 leave out 2, and the test expects a list with such a gap to be
            // refused.
            AssertRefused("VirtualOSVersionSequenceNotComplete", () => Core.VirtualOSManager.UpdateVirtualOS(os, attributes, new[] { 1, 3 }.Select(x => new VirtualOSVersionAttributes { Version = x })));

            var host = Host("PC", HostGroup(), HardwareType());
            Core.HostJobManager.CreateDeploymentJob(new DeploymentJobConfig { HostIDs = new[] { host }, Name = "Deploy", AvailableTime = DateTime.UtcNow });
            var job = Core.HostJobManager.ListHostJobs().Items.Single().ID;
            // Right after the job is created, the test expects completing it from the host side to
            // find no job.
            AssertRefused("NoHostJobFound", () => Core.HostRuntimeManager.CompleteHostJob(host, HostJobState.Failed));
            Core.HostJobManager.CancelHostJobs(new[] { job });
            // A second cancel of the same job is refused as a state transition, so a cancelled job
            // cannot be cancelled again.
            AssertRefused("InvalidHostJobStateTransition", () => Core.HostJobManager.CancelHostJobs(new[] { job }));

            Setting("MulticastCommandPort", "7000", true);
            // The third argument of Setting marks the entry read-only, so updating it through the
            // manager is refused.
            AssertRefused("ConfigEntryIsReadOnly", () => Core.ConfigManager.UpdateConfigEntry(Core.ConfigManager.ListConfigEntries().Items.Single(x => x.Name == "MulticastCommandPort").ID, new ConfigAttributes { Value = "1" }));

            var package = Core.PackageManager.CreatePackage();
            AssertRefused("InvalidPackageID", () => Core.PackageManager.GetPackage("ABC"));
            // For a package that was just created, the test expects a request for revision 1 to be
            // refused.
            AssertRefused("RequestedRevisionOfPackageNotCurrent", () => Core.PackageManager.GetPackageResourceSummary(package, 1));
            // A malformed job id surfaces as a plain ArgumentException, not as a business
            // exception with an error code.
            Assert.Throws<ArgumentException>(() => Core.HostRuntimeManagerREST.GetJobStatus("no guid"));
        }

        /// <summary>
        /// The null case is the control. A licence allowing one host and one content server passes,
        /// so Record.Exception returns null, and null?.Message then equals the null error code.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("LicenseExpired")]
        [InlineData("LicenseNotValidForVersion")]
        [InlineData("LicensedNumberOfHostsExceeded")]
        [InlineData("LicensedNumberOfContentServersExceeded")]
        public void LicenseValidation_RefusesAnExpiredWrongOrExceededLicence(string errorCode)
        {
            var group = HostGroup();
            Host("PC-1", group, HardwareType());
            // Each error code picks the licence that should trigger it: an invalid licence, one
            // whose major version is one above the running ServerCore assembly, or one with a
            // limit of zero.
            var license = errorCode == "LicenseExpired" ? License(valid: false)
                : errorCode == "LicenseNotValidForVersion" ? License(major: typeof(ServerCore).Assembly.GetName().Version.Major + 1)
                : errorCode == "LicensedNumberOfHostsExceeded" ? License(hosts: 0)
                : errorCode == "LicensedNumberOfContentServersExceeded" ? License(contentServers: 0) : License(hosts: 1, contentServers: 1);
            // The validation is built directly from the licence and two data-access objects, so it
            // runs without a ServerCore.
            var validation = new LicenseValidation(license, PermissionDataAccessFactory.CreateOpenRuntimePermissionReader(), ContentServerDataAccessFactory.CreateContentServerDataAccess());
            Assert.Equal(errorCode, Record.Exception(() => validation.Validate())?.Message);
        }

        /// <summary>
        /// Limits are checked on add: one host already exists, so a limit of one refuses a second
        /// host.
        /// </summary>
        [Fact]
        public void LicenceLimits_RefuseMoreHostsAndContentServers()
        {
            int group = HostGroup(), hardware = HardwareType();
            Host("PC-1", group, hardware);
            // The using block disposes this separate core. The other tests go through the base
            // class's Core.
            using (var core = new ServerCore(Config, License(hosts: 1, contentServers: 1)))
            {
                AssertRefused("LicensedNumberOfHostsExceeded", () => core.HostManager.AddHost(new HostAttributes { Name = "PC-2", BiosGuid = Guid.NewGuid(), HostGroupID = group, HardwareTypeID = hardware }));
                AssertRefused("LicensedNumberOfContentServersExceeded", () => core.ContentServerManager.AddContentServer(new ContentServerAttributes { InternalName = "cs2" }));
            }
        }

        /// <summary>
        /// Checks that a licence monitor firing LicenseExpired makes the server's manager getters
        /// throw.
        /// </summary>
        [Fact]
        public void LicenceExpiry_SwapsInTheLockedCore()
        {
            var server = new NetCimServer();
            SetCore(server, new ServerCore(Config, License()));
            Assert.NotNull(server.HostManager);
            // LicenseEnd is set to yesterday, so the licence has already run out when the monitor
            // starts.
            using (var monitor = new LicenseMonitor(new LicenseInfo { IsValid = true, LicenseEnd = DateTime.Today.AddDays(-1) }))
            {
                // The handler is bound by name through reflection to OnLicenseExpired on this
                // server instance, which wires the server to the event.
                monitor.LicenseExpired += (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), server, "OnLicenseExpired");
                monitor.Start();
                // WaitFor keeps checking until reading HostManager throws with the message
                // LicenseExpired. Before expiry the getter returned a value, as the NotNull check
                // shows.
                WaitFor(() => Record.Exception(() => server.HostManager)?.Message == "LicenseExpired");
            }
        }

        /// <summary>
        /// Assert.Throws passes only for exactly NetCimBusinessException, not for a subclass, and
        /// the exception's ErrorCode must then equal the expected code.
        /// </summary>
        private static void AssertRefused(string errorCode, Action action)
        {
            Assert.Equal(errorCode, Assert.Throws<NetCimBusinessException>(action).ErrorCode);
        }
    }
}
