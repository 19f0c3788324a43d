/*
 * Database tests of the rules the data access keeps: which hosts get their config-changed flag
 * when a related row changes, which log entries and packages cleanup removes, how state filters
 * select hosts and host groups, and that name lookups ignore case. Each test builds its rows on a
 * fresh database through the Rows helpers, then reads results back through the same factories and
 * compares them with fixed expected names or IDs.
 */
using System.Collections.Generic;
using System.Linq;
using Velvenor.NetCim6.Common.DriverCollectionManagement;
using Velvenor.NetCim6.Common.HardwareTypeManagement;
using Velvenor.NetCim6.Common.HostGroupManagement;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.Common.PackageManagement;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.SystemActionManagement;
using Xunit;

namespace Velvenor.NetCim6.DataAccess.Tests
{
    /// <summary>The rules the data-access jobs rest on.</summary>
    [Trait("Category", "Database")]
    public class RuleTests : Rows
    {
        /// <summary>
        /// Names are sorted and comma-joined so the comparison does not depend on listing order.
        /// </summary>
        private static string Names(IEnumerable<Host> hosts) => string.Join(",", hosts.Select(x => x.Name).OrderBy(x => x));

        /// <summary>
        /// PC1 (HW1) in G1 deploys S1 with action A1, PC2 (HW2) in G2 deploys S2 and the driver
        /// collection of HW2, PC3 (HW1) in G3 deploys nothing.
        /// </summary>
        [Theory]
        [InlineData("HostGroup", "PC1")]
        [InlineData("Sequence", "PC2")]
        [InlineData("DriverCollection", "PC1")]
        [InlineData("HardwareType", "PC1,PC3")]
        [InlineData("Package", "PC1")]
        public void ConfigChangeMarksTheAffectedHosts(string change, string marked)
        {
            int hw1 = HardwareType("HW1"), hw2 = HardwareType("HW2"), version = VirtualOSVersion(), a1 = Action("A1");
            int s1 = Sequence("S1", version, a1), s2 = Sequence("S2", version), g1 = Group("G1", s1), g2 = Group("G2", s2);
            int driverCollection = DriverCollection(hw2);
            var hosts = HostDataAccessFactory.CreateHostDataAccess(Open);
            // Clearing the flag on all three hosts first means only the change under test can set
            // it again, which the next line checks.
            hosts.ResetConfigChangedFlag(A(Host("PC1", g1, hw1), Host("PC2", g2, hw2), Host("PC3", Group("G3"), hw1)));
            Assert.Empty(hosts.ListHosts(new HostFilter { ConfigChanged = true }).Items);

            switch (change)
            {
                case "HostGroup":
                    // G1 is stored again with the same sequence and no content server; only its
                    // host PC1 is expected to be marked.
                    HostGroupDataAccessFactory.CreateHostGroupDataAccess(Open).UpdateHostGroup(g1, GroupAttributes("G1", s1, null));
                    break;
                case "Sequence":
                    // A changed description alone counts as a change to S2, marking PC2 whose
                    // group G2 deploys it.
                    var attributes = SequenceAttributes("S2", version);
                    attributes.Description = "changed";
                    DeploymentSequenceDataAccessFactory.CreateDeploymentSequenceDataAccess(Open).UpdateDeploymentSequence(s2, attributes);
                    break;
                case "DriverCollection":
                    // Moving the collection from HW2 to HW1 is expected to mark PC1 only, not PC2
                    // and not PC3, whose group deploys nothing.
                    DriverCollectionDataAccessFactory.CreateDriverCollectionDataAccess().UpdateDriverCollection(driverCollection,
                        new DriverCollectionAttributes { HardwareTypeID = hw1, OSVersion = OSVersion.Win10, OSArchitecture = OSArchitecture.x64 });
                    break;
                case "HardwareType":
                    // Renaming HW1 marks both HW1 hosts, PC3 included although its group deploys
                    // nothing.
                    HardwareTypeDataAccessFactory.CreateHardwareTypeDataAccess(Open).UpdateHardwareType(hw1, new HardwareTypeAttributes { Name = "HW1b" });
                    break;
                case "Package":
                    // The package is reached through action A1; changing its resources marks PC1,
                    // whose sequence S1 contains that action.
                    string packageID = DeploymentActionDataAccessFactory.CreateDeploymentActionDataAccess().GetDeploymentAction(a1).Package.ID;
                    PackageDataAccessFactory.CreatePackageDataAccess().UpdatePackages(new Dictionary<string, IEnumerable<ResourceInfo>> { [packageID] = A(new ResourceInfo { Path = "a.ps1" }) });
                    break;
            }

            Assert.Equal(marked, Names(hosts.ListHosts(new HostFilter { ConfigChanged = true }).Items));
        }

        [Fact]
        public void LogCleanupRemovesOnlyEntriesOlderThanTheirLevelsAge()
        {
            var access = LogDataAccessFactory.CreateLogDataAccess();
            // Each tuple is level and age in days; the message is "LEVEL days", e.g. "DEBUG 6".
            access.AddLogEntries(new[] { ("DEBUG", 4), ("DEBUG", 6), ("WARN", 6), ("FATAL", 29), ("ERROR", 31) }
                .Select(x => Log(x.Item1, "Server", x.Item1 + " " + x.Item2, x.Item2)), "SRV", "admin");

            // With 5 and 30, DEBUG 6 and ERROR 31 are removed, while DEBUG 4, WARN 6 and FATAL 29
            // stay: WARN 6 survives though older than 5 days, and FATAL 29 is younger than 30.
            Assert.Equal(2, access.CleanupLogEntries(5, 30));
            Assert.Equal("DEBUG 4,FATAL 29,WARN 6", string.Join(",", access.ListLogEntries().Items.Select(x => x.Message).OrderBy(x => x)));
        }

        [Fact]
        public void PackageCleanupRemovesOnlyOldUnreferencedPackages()
        {
            string old = Package(), recent = Package(), used = Package(), distributed = Package();
            // A system action references "used".
            SystemActionDataAccessFactory.CreateSystemActionDataAccess().AddSystemAction(new SystemActionAttributes { Name = "Reboot", PowerShellCodeBlock = "Restart-Computer" }, used);
            // A distribution to CS1 in the Sequenced state references "distributed".
            PackageDistributionDataAccessFactory.CreatePackageDistributionDataAccess().AddDistributedPackages(
                A(new AllocatedPackage { PackageID = distributed, ContentServerID = ContentServer("CS1") }), PackageDistributionState.Sequenced);
            // Every package except "recent" is set three days back, so age alone separates old
            // from recent.
            Sql("UPDATE Package SET RevisionTime = datetime('now', '-3 days') WHERE ID <> {0}", recent);
            var access = PackageDataAccessFactory.CreatePackageDataAccess();

            // With threshold 1 only "old" is removed: "recent" is too new, "used" and
            // "distributed" are referenced.
            Assert.Equal(A(old), access.CleanupPackages(1));
            // Returns false because one ID is gone; the out array names the missing one.
            Assert.False(access.PackageIDExists(A(old, recent, used, distributed), out var unknown));
            Assert.Equal(A(old), unknown);
        }

        [Fact]
        public void StateFilterOnHostsAndHostGroups()
        {
            var world = new World();
            // PC02 joins G1 next to PC01; G2 gets PC03 with the same sequence and content server.
            int pc2 = Host("PC02", world.Group, world.HardwareType), g2 = Group("G2", world.Sequence, world.ContentServer);
            Host("PC03", g2, world.HardwareType);
            // The pending job on PC02 is what makes its state Pending once recomputed.
            HostJobDataAccessFactory.CreateHostJobDataAccess(Open).AddHostJobs(A(Job(pc2, "Deploy")));
            var hosts = HostDataAccessFactory.CreateHostDataAccess(Open);
            hosts.UpdateHostState(world.Host);
            hosts.UpdateHostState(pc2);
            // PC03 is forced to Blocked directly; its group G2 then computes as Blocked.
            Sql("UPDATE Host SET State = {0} WHERE Name = 'PC03'", (int)HostState.Blocked);
            var groups = HostGroupDataAccessFactory.CreateHostGroupDataAccess(Open);
            groups.UpdateHostGroupState(world.Group);
            groups.UpdateHostGroupState(g2);

            Assert.Equal("PC02", Names(hosts.ListHosts(new HostFilter { State = HostState.Pending }).Items));
            // Flags combined with OR match hosts in either state.
            Assert.Equal("PC01,PC03", Names(hosts.ListHosts(new HostFilter { State = HostState.OK | HostState.Blocked }).Items));
            Assert.Equal("G2", Assert.Single(groups.ListHostGroups(new HostGroupFilter { HostGroupState = HostGroupState.Blocked }).Items).Name);
            // G1 holds PC01 (OK) and PC02 (Pending) and is expected as Stable.
            Assert.Equal("G1", Assert.Single(groups.ListHostGroups(new HostGroupFilter { HostGroupState = HostGroupState.Stable }).Items).Name);
        }

        [Fact]
        public void NamesAreFoundIgnoringCase()
        {
            var world = new World();
            var hosts = HostDataAccessFactory.CreateHostDataAccess(Open);

            // "pc0" matches part of the name in another case; only PC01 exists, so one result.
            Assert.Equal("PC01", Assert.Single(hosts.ListHosts(new HostFilter { Name = "pc0" }).Items).Name);
            Assert.True(hosts.HostNameExists("pc01"));
            Assert.Equal(world.Group, HostGroupDataAccessFactory.CreateHostGroupDataAccess(Open).GetHostGroupIDByName("g1"));
            Assert.True(DeploymentSequenceDataAccessFactory.CreateDeploymentSequenceDataAccess(Open).DeploymentSequenceNameExists("s1"));
        }
    }
}
