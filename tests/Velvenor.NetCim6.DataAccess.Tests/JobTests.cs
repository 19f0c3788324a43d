/*
 * Exercises each data-access object directly through its factory against the database. Rows are
 * added with helpers from Rows, then listed with a filter, an ordering and a page, updated and
 * deleted, and each result is read back. Most list checks go through Page, which takes the listing
 * result, two counts, a selector and the value expected on the page. Some factories take Open and
 * others take nothing; in the permissions test the permission access object is passed in its
 * place, and the lists it returns are limited to the caller's host groups. World builds a linked
 * host, group, hardware type, sequence and content server for the tests that need them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Threading;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.BootImageManagement;
using Velvenor.NetCim6.Common.ConfigManagement;
using Velvenor.NetCim6.Common.ContentServerManagement;
using Velvenor.NetCim6.Common.DeploymentActionManagement;
using Velvenor.NetCim6.Common.DeploymentSequenceManagement;
using Velvenor.NetCim6.Common.DriverCollectionManagement;
using Velvenor.NetCim6.Common.HardwareTypeManagement;
using Velvenor.NetCim6.Common.HostGroupManagement;
using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.Common.LogManagement;
using Velvenor.NetCim6.Common.PackageManagement;
using Velvenor.NetCim6.Common.Permission;
using Velvenor.NetCim6.Common.SystemActionManagement;
using Velvenor.NetCim6.Common.VirtualOSManagement;
using Xunit;

namespace Velvenor.NetCim6.DataAccess.Tests
{
    /// <summary>One test per data-access job, through its factory: add, list (filter, order, page), update, delete.</summary>
    [Trait("Category", "Database")]
    public class JobTests : Rows
    {
        [Fact]
        public void Hosts()
        {
            // World's host gets a Domain text variable set to corp, which the variable allocation
            // check reads back.
            var world = new World(new TextVariable("Domain", "corp"));
            Host("PC02", world.Group, world.HardwareType);
            Host("NB03", world.Group, world.HardwareType);
            // The NIC gives the host one network configuration, whose address is checked below.
            Nic(world.Host, "00:11:22:33:44:55", "10.1.2.3");
            var access = HostDataAccessFactory.CreateHostDataAccess(Open);

            // Together with the World host there are three hosts. The two named PC match the
            // filter and NB03 does not.
            Page(access.ListHosts(new HostFilter { Name = "PC" }, By(HostPropertyName.Name), 0, 1), 3, 2, x => x.Name, "PC02");
            var host = access.GetHost(world.Host);
            Assert.Equal("Domain=corp", string.Join("|", host.VariableAllocations.Select(x => x.Variable.Name + "=" + x.Variable.StringValue)));
            var nic = Assert.Single(NetworkInterfaceDataAccessFactory.CreateNetworkInterfaceDataAccess(Open).ListNetworkInterfaces(new NetworkInterfaceFilter { HostIDs = new List<int> { world.Host } }).Items);
            Assert.Equal("10.1.2.3", Assert.Single(nic.Configurations).Address.ToString());

            // An empty VariableAllocations array clears the host's allocations, as the Empty check
            // confirms. The BIOS GUID is carried over from the host that was read.
            Assert.True(access.UpdateHost(world.Host, new HostAttributes { Name = "PC01b", BiosGuid = host.BiosGuid, HostGroupID = world.Group, HardwareTypeID = world.HardwareType, VariableAllocations = new VariableAllocation[0] }));
            host = access.GetHost(world.Host);
            Assert.Equal("PC01b", host.Name);
            Assert.Empty(host.VariableAllocations);
            // After the delete, HostExists must report false for the same id.
            access.DeleteHosts(A(world.Host));
            Assert.False(access.HostExists(world.Host));
        }

        [Fact]
        public void HostGroupsAndBroadcastAddresses()
        {
            var world = new World();
            Nic(world.Host, "00:11:22:33:44:55", "10.1.2.3");
            // G2 Lab gets the World sequence and content server, so the sequence filter matches it
            // and the World group but not G3 Lab.
            int lab = Group("G2 Lab", world.Sequence, world.ContentServer);
            Group("G3 Lab");
            var access = HostGroupDataAccessFactory.CreateHostGroupDataAccess(Open);

            Page(access.ListHostGroups(new HostGroupFilter { DeploymentSequenceID = world.Sequence }, By(HostGroupPropertyName.Name), 0, 1), 3, 2, x => x.Name, "G2 Lab");
            // A group without sequence or content server assignments is still found by its name.
            Assert.Equal("G3 Lab", Assert.Single(access.ListHostGroups(new HostGroupFilter { Name = "G3" }).Items).Name);
            // ReferencedHosts counts the one World host in its group.
            Assert.Equal(1, access.GetHostGroup(world.Group).ReferencedHosts);
            // Passing null for content servers in GroupAttributes leaves the group with none, as
            // the next check shows.
            Assert.True(access.UpdateHostGroup(world.Group, GroupAttributes("G1b", world.Sequence, null)));
            Assert.Empty(access.GetHostGroup(world.Group).ContentServerIDs);

            var addresses = HostGroupBroadcastAddressDataAccessFactory.CreateHostGroupBroadcastAddressDataAccess(Open);
            addresses.ConsolidateHostGroupBroadcastAddresses(world.Group);
            // This address is user defined, so the UserDefined = false filter below excludes it
            // and finds only the derived one.
            int own = addresses.AddHostGroupBroadcastAddress(new HostGroupBroadcastAddressAttributes { BroadcastAddress = IPAddress.Parse("192.168.1.255"), Enabled = true }, world.Group);
            var found = addresses.ListHostGroupBroadcastAddresses(new HostGroupBroadcastAddressFilter { HostGroupIDs = new List<int> { world.Group }, UserDefined = false });
            Assert.Equal("10.1.2.255", Assert.Single(found.Items).BroadcastAddress.ToString());
            addresses.DeleteHostGroupBroadcastAddress(own);
            // After the user-defined address is deleted, one row remains when the filter leaves
            // UserDefined unset.
            Assert.Equal(1, addresses.ListHostGroupBroadcastAddresses(new HostGroupBroadcastAddressFilter { HostGroupIDs = new List<int> { world.Group } }).NumItemsFiltered);

            // G2 Lab has no hosts, so deleting it is allowed.
            access.DeleteHostGroup(lab);
            Assert.False(access.HostGroupExists(lab));
        }

        [Fact]
        public void HardwareTypes()
        {
            var access = HardwareTypeDataAccessFactory.CreateHardwareTypeDataAccess(Open);
            int id = HardwareType("Latitude 5");
            HardwareType("Latitude 7");
            HardwareType("OptiPlex");

            // The test expects name filters to ignore case: latitude finds both Latitude types but
            // not OptiPlex.
            Page(access.ListHardwareTypes(new HardwareTypeFilter { Name = "latitude" }, By(HardwareTypePropertyName.Name), 0, 1), 3, 2, x => x.Name, "Latitude 7");
            Assert.True(access.UpdateHardwareType(id, new HardwareTypeAttributes { Name = "Latitude 3" }));
            // Looking up the new name returns the same id, which shows the rename kept the row.
            Assert.Equal(id, access.GetHardwareTypeIDByName("Latitude 3"));
            access.DeleteHardwareTypes(A(id));
            Assert.False(access.CheckHardwareTypeIDsExist(A(id), out _));
        }

        [Fact]
        public void DriverCollections()
        {
            var access = DriverCollectionDataAccessFactory.CreateDriverCollectionDataAccess();
            int hardwareType = HardwareType("HW1");
            // The names checked below show a collection's name is built from its hardware type
            // name, OS version and architecture.
            int id = DriverCollection(hardwareType);
            // A second HW1 collection, Windows 7 x86, gives the HW1 filter two matches out of
            // three.
            access.AddDriverCollection(new DriverCollectionAttributes { HardwareTypeID = hardwareType, OSVersion = OSVersion.Win7, OSArchitecture = OSArchitecture.x86 }, Package());
            DriverCollection(HardwareType("HW2"));

            Page(access.ListDriverCollections(new DriverCollectionFilter { HardwareTypeName = "HW1" }, By(DriverCollectionPropertyName.OSVersion), 0, 1), 3, 2, x => x.Name, "HW1 Windows 10 x64");
            Assert.True(access.UpdateDriverCollection(id, new DriverCollectionAttributes { HardwareTypeID = hardwareType, OSVersion = OSVersion.Win81, OSArchitecture = OSArchitecture.x64 }));
            Assert.Equal("HW1 Windows 8.1 x64", access.GetDriverCollection(id).Name);
            // The delete reports the package ids of the removed collections; one collection gives
            // one id.
            access.DeleteDriverCollections(A(id), out var packageIDs);
            Assert.Single(packageIDs);
            Assert.False(access.CheckDriverCollectionIDsExist(A(id), out _));
        }

        [Fact]
        public void BootImages()
        {
            var access = BootImageDataAccessFactory.CreateBootImageDataAccess();
            // PE 1 and PE 2 are both added as default, and the later add takes over, so PE 2 is
            // the default afterwards.
            int first = access.AddBootImage(new BootImageAttributes { Name = "PE 1" }, Package(), true);
            int second = access.AddBootImage(new BootImageAttributes { Name = "PE 2" }, Package(), true);
            access.AddBootImage(new BootImageAttributes { Name = "PE 3" }, Package(), false);

            Assert.Equal(second, access.GetDefaultBootImage().ID);
            // With PE 2 as default, the IsDefault = false filter matches PE 1 and PE 3.
            Page(access.ListBootImages(new BootImageFilter { IsDefault = false }, By(BootImagePropertyName.Name), 0, 1), 3, 2, x => x.Name, "PE 3");
            // Updating PE 1 with the flag set makes it the default again.
            Assert.True(access.UpdateBootImage(first, new BootImageAttributes { Name = "PE 1b" }, true));
            Assert.Equal("PE 1b", access.GetDefaultBootImage().Name);
            access.DeleteBootImages(A(first), out _);
            Assert.False(access.BootImagesExist(A(first), out _));
        }

        [Fact]
        public void DeploymentActions()
        {
            var access = DeploymentActionDataAccessFactory.CreateDeploymentActionDataAccess();
            // Join domain is in the sequence but lacks install, and Install Zip has install but is
            // not in the sequence. The combined filter therefore matches only Office and Chrome.
            int office = Action("Install Office"), chrome = Action("Install Chrome"), join = Action("Join domain");
            int sequence = Sequence("S1", VirtualOSVersion(), office, chrome, join);
            Action("Install Zip");

            Page(access.ListDeploymentActions(new DeploymentActionFilter { Name = "install", DeploymentSequenceID = sequence }, By(DeploymentActionPropertyName.Name), 0, 1), 4, 2, x => x.Name, "Install Office");
            // Office belongs to one sequence, S1.
            Assert.Equal(1, access.GetDeploymentAction(office).ReferencedDeploymentSequences);
            Assert.True(access.UpdateDeploymentAction(office, new DeploymentActionAttributes { Name = "Office", PowerShellCodeBlock = "setup.exe" }));
            // The name check is expected to ignore case.
            Assert.True(access.DeploymentActionNameExists("OFFICE"));
            int zip = access.ListDeploymentActions(new DeploymentActionFilter { Name = "Zip" }).Items.Single().ID;
            // Deleting the action reports the id of its one package.
            access.DeleteDeploymentAction(A(zip), out var packageIDs);
            Assert.Single(packageIDs);
            Assert.False(access.DeploymentActionExists(zip));
        }

        [Fact]
        public void SystemActions()
        {
            var access = SystemActionDataAccessFactory.CreateSystemActionDataAccess();
            Func<string, int> add = name => access.AddSystemAction(new SystemActionAttributes { Name = name, PowerShellCodeBlock = "Restart-Computer" }, Package());
            int id = add("Reboot");
            add("Restart service");
            add("Shutdown");

            // The filter re matches Reboot and Restart service but not Shutdown.
            Page(access.ListSystemActions(new SystemActionFilter { Name = "re" }, By(SystemActionPropertyName.Name), 0, 1), 3, 2, x => x.Name, "Restart service");
            Assert.True(access.UpdateSystemAction(id, new SystemActionAttributes { Name = "Reboot now", PowerShellCodeBlock = "Restart-Computer -Force" }));
            Assert.Equal("Reboot now", access.GetSystemAction(id).Name);
            access.DeleteSystemActions(A(id), out _);
            Assert.False(access.IsSystemActionExisting(id));
        }

        [Fact]
        public void DeploymentSequences()
        {
            var access = DeploymentSequenceDataAccessFactory.CreateDeploymentSequenceDataAccess(Open);
            int version = VirtualOSVersion(), a1 = Action("A1"), a2 = Action("A2");
            int id = Sequence("Base", version, a1, a2);
            Sequence("Dev", version, a2);
            Sequence("Server", version);

            // a2 is in Base and Dev, and Server has no actions, so the action filter matches two
            // of the three sequences.
            Page(access.ListDeploymentSequences(new DeploymentSequenceFilter { DeploymentActionID = a2 }, By(DeploymentSequencePropertyName.Name), 0, 1), 3, 2, x => x.Name, "Dev");
            var sequence = access.GetDeploymentSequence(id);
            // Action ids come back in the order they were given to the sequence.
            Assert.Equal(A(a1, a2), sequence.DeploymentActionIDs);
            Assert.Equal("Domain=lab|Join=True|Lang=en", Variables(sequence));

            // The same actions in reverse order. The check after the update shows the stored order
            // follows this list.
            var attributes = SequenceAttributes("Base", version, a2, a1);
            attributes.Variables = new UniqueNamingList<AbstractVariable>();
            // Join is dropped here. The next line then makes de the default of the last variable,
            // Lang, which is cast to OptionVariable and so has to stay last.
            attributes.Variables.AddRange(sequence.Variables.Where(x => x.Name != "Join"));
            ((OptionVariable)attributes.Variables.Last()).Options.ToList().ForEach(x => x.IsDefault = x.Name == "de");
            Assert.True(access.UpdateDeploymentSequence(id, attributes));
            sequence = access.GetDeploymentSequence(id);
            Assert.Equal(A(a2, a1), sequence.DeploymentActionIDs);
            // Lang now reads de, so a variable's string value follows its default option.
            Assert.Equal("Domain=lab|Lang=de", Variables(sequence));

            access.DeleteDeploymentSequence(id);
            Assert.False(access.DeploymentSequenceExists(id));
        }

        /// <summary>
        /// Renders the variables as Name=Value pairs joined by |, the form the assertions above
        /// compare.
        /// </summary>
        private static string Variables(DeploymentSequence sequence) => string.Join("|", sequence.Variables.Select(x => x.Name + "=" + x.StringValue));

        [Fact]
        public void VirtualOperatingSystems()
        {
            var access = VirtualOSDataAccessFactory.CreateVirtualOSDataAccess();
            int version = VirtualOSVersion("Win10 Ent");
            VirtualOSVersion("Win10 Pro");
            // Server is not a Win10 name, so the win10 filter matches only the two OSes added
            // through the helper.
            int server = access.AddVirtualOS(new VirtualOSAttributes { Name = "Server", OSVersion = OSVersion.Win2012, OSArchitecture = OSArchitecture.x64 }, Package());

            Page(access.ListVirtualOperatingSystems(new VirtualOSFilter { Name = "win10" }, By(VirtualOSPropertyName.Name), 0, 1), 3, 2, x => x.Name, "Win10 Pro");
            var vos = access.ListVirtualOperatingSystems(new VirtualOSFilter { Name = "Ent" }).Items.Single();
            var attributes = new VirtualOSAttributes { Name = "Win10 Enterprise", OSVersion = OSVersion.Win10, OSArchitecture = OSArchitecture.x64 };
            // The update passes versions 1 to 3 and the number 2. Through packageID it returns the
            // OS's existing package id, which is checked next.
            Assert.True(access.UpdateVirtualOS(vos.ID, attributes, A(1, 2, 3).Select(x => new VirtualOSVersionAttributes { Version = x }), 2, out var packageID));
            var updated = access.GetVirtualOS(vos.ID);
            Assert.Equal(vos.Package.ID, packageID);
            Assert.Equal(A(1, 2, 3), updated.Versions.Select(x => x.Version));
            // Version 1 keeps its modified time while version 2's time moves forward, so not every
            // version row is rewritten by the update.
            Assert.Equal(vos.Versions.First().ModifiedTime, updated.Versions.First().ModifiedTime);
            Assert.True(updated.Versions.ElementAt(1).ModifiedTime > vos.Versions.ElementAt(1).ModifiedTime);
            // The version id from the helper still exists after the update.
            Assert.True(access.VirtualOSVersionExists(version));
            access.DeleteVirtualOS(server, out _);
            Assert.False(access.VirtualOSExists(server));
        }

        [Fact]
        public void ContentServers()
        {
            var access = ContentServerDataAccessFactory.CreateContentServerDataAccess();
            // The end time is 17:30, so the minutes are part of the check too.
            var times = new BusinessTimeDefinition { StartTime = TimeSpan.FromHours(8), EndTime = new TimeSpan(17, 30, 0) };
            int id = access.AddContentServer(new ContentServerAttributes { InternalName = "cs-berlin", ExternalName = "cs", BusinessTimeDefinition = times });
            ContentServer("cs-munich");
            ContentServer("backup");

            // CS- is expected to match cs-berlin and cs-munich regardless of case, but not backup.
            Page(access.ListContentServers(Open, new ContentServerFilter { InternalName = "CS-" }, By(ContentServerPropertyName.InternalName), 0, 1), 3, 2, x => x.InternalName, "cs-munich");
            // Both times survive the round trip. GetContentServer is called twice, once for each
            // field.
            Assert.Equal((times.StartTime, times.EndTime), (access.GetContentServer(Open, id).BusinessTimeDefinition.StartTime, access.GetContentServer(Open, id).BusinessTimeDefinition.EndTime));
            // No BusinessTimeDefinition is passed here, and the read afterwards shows the stored
            // times cleared.
            Assert.True(access.UpdateContentServer(id, new ContentServerAttributes { InternalName = "cs-berlin", ExternalName = "cs2" }));
            Assert.Null(access.GetContentServer(Open, id).BusinessTimeDefinition);
            access.DeleteContentServer(id);
            Assert.False(access.CheckContentServerIDsExist(A(id), out _));
        }

        [Fact]
        public void HostJobs()
        {
            var world = new World();
            var access = HostJobDataAccessFactory.CreateHostJobDataAccess(Open);
            // Two jobs go to the World host and one to a new host, PC02, so the host filter
            // matches two of the three.
            access.AddHostJobs(A(Job(world.Host, "Deploy 1"), Job(world.Host, "Deploy 2"), Job(Host("PC02", world.Group, world.HardwareType), "Deploy 3")));

            var result = access.ListHostJobs(new HostJobFilter { HostID = world.Host }, By(HostJobPropertyName.Name), 0, 1);
            Page(result, 3, 2, x => x.Name, "Deploy 2");
            int id = result.Items.Single().ID;
            // The job is set to Running and marked as pushed, which the reads below check.
            access.UpdateHostJobStates(A(id), HostJobState.Running);
            access.JobPushedToHost(A(id));
            var job = access.GetHostJob(id);
            // The job's host name comes from the World host, PC01.
            Assert.Equal((HostJobState.Running, "PC01"), (job.State, job.HostName));
            // Only the marked job is pushed, so the other two count as not pushed.
            Assert.Equal(2, access.ListHostJobs(new HostJobFilter { PushedToHost = false }).NumItemsFiltered);
            // id - 1 relies on consecutive job ids. That job is not Running, so the check returns
            // false and lists it in others.
            Assert.False(access.HostJobsAreInStates(A(id, id - 1), A(HostJobState.Running), out var others));
            Assert.Equal(A(id - 1), others);
        }

        [Fact]
        public void HostRuntimeReadsTheDeploymentConfig()
        {
            var world = new World(new TextVariable("Domain", "corp"));
            // All values below come from the rows World set up for its host.
            var config = HostRuntimeDataAccessFactory.CreateHostRuntimeDataAccess().GetDeploymentConfig(world.Host);

            var sequence = Assert.Single(config.Sequences);
            Assert.Equal(5, config.BootMenuTimeout);
            // The expected hash is computed with HashValue itself from the plain text, so the
            // check does not depend on the hash algorithm.
            Assert.Equal(new HashValue { NewValue = "secret" }.GetHashedValue(), config.HostPasswordHash);
            Assert.Equal("x-PC01", sequence.HostName);
            Assert.Equal('D', sequence.DataPartition.DriveLetter);
            Assert.Equal(2, sequence.VirtualOS.PackageReference.Version);
            // Of the two OS versions, only the second is marked as the target.
            Assert.Equal(A(false, true), sequence.VirtualOS.VirtualOSVersionItems.Select(x => x.IsTargetVersion));
            Assert.Equal("A1", Assert.Single(sequence.Actions).Name);
            Assert.NotNull(sequence.DriverCollection);
            // Domain shows the host's value, corp, which was set through World, alongside the
            // other two sequence variables.
            Assert.Equal("corp|True|en", string.Join("|", sequence.Variables.Values));
        }

        [Fact]
        public void PackagesAndResources()
        {
            var access = PackageDataAccessFactory.CreatePackageDataAccess();
            // All three packages start at revision 0. Only used is tied to an entity: the system
            // action added next.
            string id = Package(), used = Package(), plain = Package();
            SystemActionDataAccessFactory.CreateSystemActionDataAccess().AddSystemAction(new SystemActionAttributes { Name = "Reboot", PowerShellCodeBlock = "Restart-Computer" }, used);

            var resources = A(new ResourceInfo { Path = "setup.exe", Type = ResourceType.File, Size = 10 }, new ResourceInfo { Path = "lib", Type = ResourceType.Directory });
            // Setting resources on a package raises its revision to 1.
            Assert.Equal(1, access.UpdatePackages(new Dictionary<string, IEnumerable<ResourceInfo>> { [id] = resources }).Single().Revision);
            Assert.Equal(A("lib", "setup.exe"), access.GetPackageResourceSummary(id).ResourceInfos.Select(x => x.Path).OrderBy(x => x));
            // id is now at revision 1, so the Revision = 0 filter matches used and plain.
            Page(access.ListPackages(new PackageFilter { Revision = 0 }, By(PackagePropertyName.ID), 0, 1), 3, 2, x => x.ID, plain);
            var package = access.GetPackage(used);
            // A package reports the type and name of the entity that uses it.
            Assert.Equal((EntityType.SystemAction, "Reboot"), (package.EntityType, package.EntityName));
            access.DeletePackages(A(id));
            Assert.False(access.PackageIDExists(A(id), out _));
        }

        [Fact]
        public void PackageDistribution()
        {
            var world = new World();
            var access = PackageDistributionDataAccessFactory.CreatePackageDistributionDataAccess();
            // World's rows give its content server three allocated packages.
            var allocated = access.ListAllocatedPackages();
            Assert.Equal(3, allocated.Count(x => x.ContentServerID == world.ContentServer));

            // The allocations are recorded as distributed packages in the Sequenced state, and
            // their ids are returned.
            var ids = access.AddDistributedPackages(allocated, PackageDistributionState.Sequenced);
            // EntityType is combined as flags, so the filter asks for both types at once and
            // matches two of the three packages.
            var filter = new DistributedPackageFilter { EntityType = EntityType.DeploymentAction | EntityType.DriverCollection };
            Page(access.ListDistributedPackages(filter, By(DistributedPackagePropertyName.EntityName), 0, 1), 3, 2, x => x.EntityName, "HW1 Windows 10 x64");
            // Only packages currently in Sequenced move to Distributed. All three do, and the
            // content servers touched are reported.
            Assert.Equal(3, access.UpdateDistributedPackageState(ids, PackageDistributionState.Sequenced, PackageDistributionState.Distributed, null, out var contentServers));
            Assert.Equal(A(world.ContentServer), contentServers);
            // The server's summary state becomes Distributed once all its packages are
            // distributed.
            Assert.Equal(PackageDistributionSummaryState.Distributed, ContentServerDataAccessFactory.CreateContentServerDataAccess().GetContentServer(Open, world.ContentServer).PackageDistributionState);
            Assert.True(access.ListDistributedPackages().Items.All(x => x.IsAllocated && x.State == PackageDistributionState.Distributed));
            // The dictionary maps one distributed package id to 4, and that one row is changed to
            // Forced.
            Assert.Equal(1, access.UpdateDistributedPackages(new Dictionary<int, int> { [ids.First()] = 4 }, PackageDistributionState.Forced));
            // The World content server has no business times, so its entry is null.
            Assert.Null(access.ListContentServerBusinessTimeBlocks()[world.ContentServer]);
            Assert.Equal(3, access.DeleteDistributedPackages(ids));
        }

        [Fact]
        public void ConfigEntries()
        {
            // Resets the Setting table to exactly three rows, so the counts below are known.
            Sql("DELETE FROM Setting; INSERT INTO Setting (Name, Value, IsReadOnly) VALUES ('PackageRootPath', 'C:\\p', 0), ('MaxAge', '5', 0), ('Version', '6', 1)");
            var access = ConfigDataAccessFactory.CreateConfigDataAccess();

            // With an empty filter, all three rows match.
            Page(access.ListConfigEntries(new ConfigEntryFilter(), By(ConfigEntryPropertyName.Name), 0, 1), 3, 3, x => x.Name, "Version");
            // Lookup by name is expected to ignore case, so maxage finds MaxAge.
            var entry = access.GetConfigEntry("maxage");
            Assert.True(access.UpdateConfigEntry(entry.ID, new ConfigAttributes { Value = "7" }));
            Assert.Equal("7", access.GetConfigEntry(entry.ID).Value);
        }

        [Fact]
        public void Logs()
        {
            var access = LogDataAccessFactory.CreateLogDataAccess();
            // Three entries, two of them at ERROR, are written as one batch with a host and a user
            // name.
            access.AddLogEntries(A(Log("ERROR", "Server", "disk full", 1), Log("INFO", "Server", "started", 2), Log("ERROR", "Agent", "no network", 3)), "SRV", "admin");

            // ERROR corresponds to LogLevel.Error, so two entries match.
            Page(access.ListLogEntries(new LogEntryFilter { LogLevel = LogLevel.Error }, By(LogEntryPropertyName.Message), 0, 1), 3, 2, x => x.Message, "no network");
            // Each logger is listed once; sorting makes the comparison independent of order.
            Assert.Equal(A("Agent", "Server"), access.ListLoggers().OrderBy(x => x));
            // The test expects two of the three entries to be older than the two-day cutoff.
            Assert.Equal(2, access.DeleteLogEntries(DateTime.UtcNow.AddDays(-2)));
        }

        /// <summary>
        /// Sets the current principal for data access: the first SID becomes the primary SID and
        /// the rest become group SIDs. ClaimsPrincipal.Current then reads this principal in the
        /// test below.
        /// </summary>
        private static void Caller(params string[] sids) => Thread.CurrentPrincipal = new ClaimsPrincipal(new ClaimsIdentity(
            sids.Select((sid, i) => new Claim(i == 0 ? ClaimTypes.PrimarySid : ClaimTypes.GroupSid, sid)), "test"));

        [Fact]
        public void PermissionsLimitARestrictedCaller()
        {
            int hardwareType = HardwareType("HW"), g1 = Group("G1"), g2 = Group("G2");
            int pc = Host("PC01", g1, hardwareType);
            Host("PC02", g2, hardwareType);
            var access = PermissionDataAccessFactory.CreatePermissionDataAccess();
            // An administrators profile with access to all host groups.
            access.AddPermissionProfile(new PermissionProfileAttributes { SID = "S-1-5-32-544", Roles = Role.Administrator, HasAccessToAllHostGroups = true, HostGroupIDs = new int[0] });
            int users = access.AddPermissionProfile(new PermissionProfileAttributes { SID = "S-1-5-21-1-513", Roles = Role.User, HostGroupIDs = A(g2) });
            access.AddPermissionProfile(new PermissionProfileAttributes { SID = "S-1-5-21-9", Roles = Role.User | Role.PxeServer, HostGroupIDs = A(g1, g2) });

            // Before the update, g1 is matched by the all-groups profile and by S-1-5-21-9, two
            // profiles of three.
            Page(access.ListPermissionProfiles(new PermissionProfileFilter { HostGroupID = g1 }, By(PermissionProfilePropertyName.SID), 0, 1), 3, 2, x => x.SID, "S-1-5-32-544");
            // The users profile now covers only g1.
            Assert.True(access.UpdatePermissionProfile(users, new PermissionProfileAttributes { SID = "S-1-5-21-1-513", Roles = Role.User, HostGroupIDs = A(g1) }));

            // A caller in the 513 group gets the User role from that profile.
            Caller("S-1-5-21-1-1001", "S-1-5-21-1-513");
            Assert.Equal(Role.User, access.GetRolesForUser(ClaimsPrincipal.Current.Claims));
            // Passing the permission access to the factories limits the lists to the caller's
            // groups, so only G1 and its host PC01 are seen.
            Assert.Equal("G1", Assert.Single(HostGroupDataAccessFactory.CreateHostGroupDataAccess(access).ListHostGroups().Items).Name);
            Assert.Equal(pc, Assert.Single(HostDataAccessFactory.CreateHostDataAccess(access).ListHosts().Items).ID);
            // With the administrators SID added, the caller's host count covers both hosts.
            Caller("S-1-5-21-1-1001", "S-1-5-21-1-513", "S-1-5-32-544");
            Assert.Equal(2, access.GetHostCount());

            access.DeletePermissionProfile(users);
            Assert.False(access.PermissionProfileExists(users));
        }

        [Fact]
        public void RevisionIsTheSchemaRevision()
        {
            // The database is expected to be at schema revision 29.
            Assert.Equal(29, RevisionReaderFactory.CreateRevisionReader().GetLatestRevision());
        }
    }
}
