/*
 * Exercises ServerCore's managers against the fresh database and administrator caller that
 * CoreTest provides, one scenario per test. Rows are made through helpers or the managers,
 * changed, read back through get and list calls with filters, paging and ordering, then deleted.
 * Tests of scheduled work call Core.Start and poll with WaitFor, checking stored state or a log
 * line caught by the shared appender. Permission and runtime tests act as a given user by
 * reassigning Caller, or as a machine by passing a host's GUID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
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
using Velvenor.NetCim6.Common.HostRuntimeManagement;
using Velvenor.NetCim6.Common.LogManagement;
using Velvenor.NetCim6.Common.PackageManagement;
using Velvenor.NetCim6.Common.Permission;
using Velvenor.NetCim6.Common.SystemActionManagement;
using Velvenor.NetCim6.Common.VirtualOSManagement;
using Xunit;

namespace Velvenor.NetCim6.Core.Tests
{
    /// <summary>
    /// One test per job of the server core, through ServerCore's managers.
    /// </summary>
    [Trait("Category", "Database")]
    public class JobTests : CoreTest
    {
        [Fact]
        public void Hosts_AreAddedListedUpdatedAndDeleted()
        {
            int group = HostGroup(), hardware = HardwareType();
            int a = Host("PC-A", group, hardware), b = Host("PC-B", group, hardware);
            var byName = new[] { new OrderDefinition<HostPropertyName> { PropertyName = HostPropertyName.Name, SortOrder = SortOrder.Descending } };

            // Page 0 of size 1 under descending name order holds only PC-B, while NumItemsFiltered
            // still counts both hosts of the group.
            var page = Core.HostManager.ListHosts(new HostFilter { HostGroupIDs = new List<int> { group } }, byName, 0, 1);
            Assert.Equal(2, page.NumItemsFiltered);
            Assert.Equal("PC-B", page.Items.Single().Name);

            Assert.True(Core.HostManager.UpdateHost(a, new HostAttributes { Name = "PC-C", BiosGuid = Guid.NewGuid(), HostGroupID = group, HardwareTypeID = hardware }));
            Assert.Equal("PC-C", Core.HostManager.GetHost(a).Name);
            Core.HostManager.DeleteHost(b);
            // After PC-B is deleted only host a remains, under its original ID despite the rename.
            Assert.Equal(new[] { a }, Core.HostManager.ListHosts().Items.Select(x => x.ID));
        }

        [Fact]
        public void Hosts_AreImportedFromTheFilledTemplate()
        {
            HostGroup("Lab");
            HardwareType("Desk");
            var file = Path.Combine(Db.Folder, "hosts.xlsx");
            using (var template = Core.HostManager.PublishImportHostTemplate())
            using (var sheet = new SpreadsheetLight.SLDocument(template))
            {
                // The template has one sheet per lookup list; HardwareTypes lists the existing
                // types, so Desk sits in A1.
                Assert.Equal(new[] { "Hosts", "HardwareTypes", "HostGroups", "MetaData" }, sheet.GetSheetNames());
                sheet.SelectWorksheet("HardwareTypes");
                Assert.Equal("Desk", sheet.GetCellValueAsString("A1"));
                sheet.SelectWorksheet("Hosts");
                // Index i goes to row 2 + i / 4 and column 1 + i % 4. So i = 0..3 fill row 2
                // (PC-1, valid GUID) and i = 4..7 fill row 3 (PC-2, "no guid"). ToList forces the
                // lazy Select to actually call SetCellValue.
                new[] { "PC-1", Guid.NewGuid().ToString(), "Desk", "Lab", "PC-2", "no guid", "Desk", "Lab" }
                    .Select((value, i) => sheet.SetCellValue(SpreadsheetLight.SLConvert.ToCellReference(2 + i / 4, 1 + i % 4), value)).ToList();
                sheet.SaveAs(file);
            }

            ICollection<ImportHostAttributes> rows;
            using (var stream = File.OpenRead(file))
                rows = Core.HostManager.ReadImportHostFile(stream);
            // Only PC-2's row carries an error, so the counts come back as 0 and 1 in sheet order.
            Assert.Equal(new[] { 0, 1 }, rows.Select(x => x.ErrorMessages.Count));

            // Only error-free rows are imported. The import completes later, so completion is
            // polled through the handle's ID before the handle's single result is read.
            var handle = Core.HostManager.ImportHosts(rows.Where(x => !x.ErrorMessages.Any()));
            WaitFor(() => Core.HostManager.GetImportHostHandle(handle.ID).ImportHostResults.All(x => x.ImportHostActionState == ImportHostActionState.Completed));
            Assert.Equal(ImportHostAction.Added, handle.ImportHostResults.Single().ImportHostAction);
            Assert.Equal("PC-1", Core.HostManager.ListHosts().Items.Single().Name);
        }

        [Fact]
        public void HostGroupsAndBroadcastAddresses_AreManaged()
        {
            var server = ContentServer("cs1");
            int alpha = HostGroup("Alpha", new[] { server }), beta = HostGroup("Beta", new[] { server });
            var byName = new[] { new OrderDefinition<HostGroupPropertyName> { PropertyName = HostGroupPropertyName.Name, SortOrder = SortOrder.Descending } };
            // Both groups use the same content server. Filtering by it and paging one item in
            // descending name order yields Beta, with two matches in total.
            var page = Core.HostGroupManager.ListHostGroups(new HostGroupFilter { ContentServerID = server }, byName, 0, 1);
            Assert.Equal(2, page.NumItemsFiltered);
            Assert.Equal("Beta", page.Items.Single().Name);

            var group = Core.HostGroupManager.GetHostGroup(alpha);
            group.Name = "Gamma";
            group.HostPassword = new HashValue();
            Assert.True(Core.HostGroupManager.UpdateHostGroup(alpha, group));
            Core.HostGroupManager.DeleteHostGroup(beta);
            Assert.Equal("Gamma", Core.HostGroupManager.ListHostGroups().Items.Single().Name);

            var address = Core.HostGroupManager.AddHostGroupBroadcastAddress(new HostGroupBroadcastAddressAttributes { BroadcastAddress = IPAddress.Parse("10.1.255.255"), Enabled = true }, alpha);
            Core.HostGroupManager.SetHostGroupBroadcastAddressEnabledState(address, false);
            var filter = new HostGroupBroadcastAddressFilter { HostGroupIDs = new List<int> { alpha } };
            // The address was added enabled and then disabled; the group-filtered list shows the
            // stored flag.
            Assert.False(Core.HostGroupManager.ListHostGroupBroadcastAddresses(filter).Items.Single().Enabled);
            Core.HostGroupManager.DeleteHostGroupBroadcastAddress(address);
            Assert.Empty(Core.HostGroupManager.ListHostGroupBroadcastAddresses(filter).Items);
        }

        [Fact]
        public void HardwareTypes_AreManaged()
        {
            int desk = HardwareType("Desk"), note = HardwareType("Note");
            Assert.True(Core.HardwareTypeManager.UpdateHardwareType(desk, new HardwareTypeAttributes { Name = "Tower" }));
            // The name filter matches on the fragment Tow, finding the renamed Tower.
            Assert.Equal("Tower", Core.HardwareTypeManager.ListHardwareTypes(new HardwareTypeFilter { Name = "Tow" }).Items.Single().Name);
            Core.HardwareTypeManager.DeleteHardwareTypes(note);
            Assert.Equal(new[] { desk }, Core.HardwareTypeManager.ListHardwareTypes().Items.Select(x => x.ID));
        }

        [Fact]
        public void DriverCollections_AreManagedWithTheirPackages()
        {
            var attributes = new DriverCollectionAttributes { HardwareTypeID = HardwareType(), OSVersion = OSVersion.Win10, OSArchitecture = OSArchitecture.x64 };
            var id = Core.DriverCollectionManager.AddDriverCollection(attributes);
            // The package ID is kept so the test can check, after the delete, that the package
            // went with the collection.
            var package = Core.DriverCollectionManager.GetDriverCollection(id).Package.ID;
            attributes.OSArchitecture = OSArchitecture.x86;
            Assert.True(Core.DriverCollectionManager.UpdateDriverCollection(id, attributes));
            // Filtering on x86 finds the collection only because the update changed its
            // architecture from x64.
            Assert.Equal(id, Core.DriverCollectionManager.ListDriverCollections(new DriverCollectionFilter { OSArchitecture = OSArchitecture.x86 }).Items.Single().ID);

            Core.DriverCollectionManager.DeleteDriverCollection(id);
            Assert.Empty(Core.DriverCollectionManager.ListDriverCollections().Items);
            Assert.Empty(Core.PackageManager.ListPackages(new PackageFilter { ID = package }).Items);
        }

        [Fact]
        public void BootImages_AreManagedWithOneDefault()
        {
            var first = Core.BootImageManager.AddBootImage(new BootImageAttributes { Name = "PE" }, true);
            var second = Core.BootImageManager.AddBootImage(new BootImageAttributes { Name = "PE 2" });
            Assert.True(Core.BootImageManager.SetBootImageAsDefault(second));
            // The first image was added as default. Making the second default leaves exactly one
            // default, as Single checks.
            Assert.Equal(second, Core.BootImageManager.ListBootImages(new BootImageFilter { IsDefault = true }).Items.Single().ID);
            Assert.True(Core.BootImageManager.UpdateBootImage(first, new BootImageAttributes { Name = "PE 1" }));
            Assert.Equal("PE 1", Core.BootImageManager.GetBootImage(first).Name);
            Core.BootImageManager.DeleteBootImages(first);
            Assert.Equal(new[] { second }, Core.BootImageManager.ListBootImages().Items.Select(x => x.ID));
        }

        [Fact]
        public void DeploymentActions_AreManaged()
        {
            var id = Action("Install");
            Assert.True(Core.DeploymentActionManager.UpdateDeploymentAction(id, new DeploymentActionAttributes { Name = "Setup", PowerShellCodeBlock = "Get-Date", RebootAfterExecution = true }));
            var action = Core.DeploymentActionManager.GetDeploymentAction(id);
            // The action's package ID is six characters long.
            Assert.Equal(new object[] { "Setup", true, 6 }, new object[] { action.Name, action.RebootAfterExecution, action.Package.ID.Length });
            Core.DeploymentActionManager.DeleteDeploymentAction(id);
            Assert.Empty(Core.DeploymentActionManager.ListDeploymentActions().Items);
        }

        [Fact]
        public void SystemActions_AreManaged()
        {
            var id = Core.SystemActionManager.AddSystemAction(new SystemActionAttributes { Name = "Reboot", PowerShellCodeBlock = "Restart-Computer" });
            Assert.True(Core.SystemActionManager.UpdateSystemAction(id, new SystemActionAttributes { Name = "Restart", PowerShellCodeBlock = "Restart-Computer -Force" }));
            Assert.Equal("Restart", Core.SystemActionManager.ListSystemActions(new SystemActionFilter { Name = "Rest" }).Items.Single().Name);
            Core.SystemActionManager.DeleteSystemActions(id);
            Assert.Empty(Core.SystemActionManager.ListSystemActions().Items);
        }

        [Fact]
        public void DeploymentSequences_KeepVariablesAndActionOrder()
        {
            int first = Action("First"), second = Action("Second"), os = VirtualOSVersion();
            var id = Sequence("Office", os, second, first);
            var sequence = Core.DeploymentSequenceManager.GetDeploymentSequence(id);
            // The actions keep the order given, second before first, rather than ID order.
            Assert.Equal(new[] { second, first }, sequence.DeploymentActionIDs);
            Assert.Equal("example", ((TextVariable)sequence.Variables.Single()).Value);

            sequence.Variables.Add(new BoolVariable("Join", true));
            sequence.DeploymentActionIDs = new List<int> { first };
            Assert.True(Core.DeploymentSequenceManager.UpdateDeploymentSequence(id, sequence));
            sequence = Core.DeploymentSequenceManager.ListDeploymentSequences().Items.Single();
            // The added Join variable follows the existing Domain variable. Replacing the action
            // list leaves only first.
            Assert.Equal(new[] { "Domain", "Join" }, sequence.Variables.Select(x => x.Name));
            Assert.Equal(new[] { first }, sequence.DeploymentActionIDs);
            Core.DeploymentSequenceManager.DeleteDeploymentSequence(id);
            Assert.Empty(Core.DeploymentSequenceManager.ListDeploymentSequences().Items);
        }

        [Fact]
        public void VirtualOperatingSystems_AreManagedWithVersions()
        {
            var attributes = new VirtualOSAttributes { Name = "Windows 10", OSVersion = OSVersion.Win10, OSArchitecture = OSArchitecture.x64 };
            var id = Core.VirtualOSManager.AddVirtualOS(attributes);
            Assert.True(Core.VirtualOSManager.UpdateVirtualOS(id, attributes, new[] { 1, 2 }.Select(x => new VirtualOSVersionAttributes { Version = x })));
            Assert.True(Core.VirtualOSManager.UpdateVirtualOS(id, attributes, new[] { new VirtualOSVersionAttributes { Version = 1 } }));
            // Updating with versions 1 and 2, then with 1 alone, leaves only 1. The version list
            // passed to UpdateVirtualOS replaces the stored one.
            Assert.Equal(new[] { 1 }, Core.VirtualOSManager.GetVirtualOS(id).Versions.Select(x => x.Version));

            var package = Core.VirtualOSManager.ListVirtualOperatingSystems(new VirtualOSFilter { Name = "Windows" }).Items.Single().Package.ID;
            Core.VirtualOSManager.DeleteVirtualOS(id);
            Assert.Empty(Core.VirtualOSManager.ListVirtualOperatingSystems().Items);
            // Deleting the virtual OS also deletes its package.
            Assert.Empty(Core.PackageManager.ListPackages(new PackageFilter { ID = package }).Items);
        }

        [Fact]
        public void ContentServers_AreManagedAndPinged()
        {
            // nohost.invalid uses the reserved .invalid top-level domain, which never resolves, so
            // that server must report offline while localhost reports online.
            int local = ContentServer("localhost"), other = ContentServer("nohost.invalid");
            Assert.True(Core.ContentServerManager.UpdateContentServer(other, new ContentServerAttributes { InternalName = "nohost.invalid", BusinessTimeDefinition = new BusinessTimeDefinition { StartTime = TimeSpan.FromHours(8), EndTime = TimeSpan.FromHours(18) } }));
            // The 8:00 to 18:00 window given on update is stored and read back.
            Assert.Equal(TimeSpan.FromHours(18), Core.ContentServerManager.GetContentServer(other).BusinessTimeDefinition.EndTime);

            var online = Core.ContentServerManager.CheckContentServersOnline(new[] { local, other });
            Assert.True(online[local]);
            Assert.False(online[other]);

            Core.ContentServerManager.DeleteContentServer(other);
            // The delete is polled rather than asserted once, waiting until only localhost is
            // listed.
            WaitFor(() => Core.ContentServerManager.ListContentServers().Items.Count == 1);
        }

        [Fact]
        public void HostJobs_AreCreatedCancelledAndWakeTheirHosts()
        {
            var host = Host("PC-A", HostGroup("Lab", new[] { ContentServer("localhost") }), HardwareType());
            Core.HostJobManager.CreateDeploymentJob(new DeploymentJobConfig { HostIDs = new[] { host }, Name = "Deploy", AvailableTime = DateTime.UtcNow, WakeOnLanEnabled = true });
            var job = Core.HostJobManager.ListHostJobs(new HostJobFilter { HostID = host }).Items.Single();
            Assert.Equal(new object[] { "Deploy", HostJobState.Pending }, new object[] { job.Name, job.State });

            Core.HostJobManager.CancelHostJobs(new[] { job.ID });
            Assert.Equal(HostJobState.Canceled, Core.HostJobManager.ListHostJobs().Items.Single().State);
            // The summary counts the cancelled job under Canceled.
            Assert.Equal(1, Core.HostJobManager.GetJobSummaryState().Categories[HostJobState.Canceled]);

            Core.HostJobManager.WakeUpHosts(new[] { host });
            // The wake still runs for the host after its job was cancelled. Success is seen only
            // through the exact log line the appender captured.
            WaitFor(() => Logged("Pushing hosts PC-A from content server 'localhost'."));
        }

        [Fact]
        public void PendingJobs_ArePushedToTheContentServersOnceDue()
        {
            var host = Host("PC-A", HostGroup("Lab", new[] { ContentServer("localhost") }), HardwareType());
            Core.HostJobManager.CreateDeploymentJob(new DeploymentJobConfig { HostIDs = new[] { host }, Name = "Deploy", AvailableTime = DateTime.UtcNow, WakeOnLanEnabled = true });
            Core.Start();
            // The job counts as pushed once the PushedToHost filter lists it.
            WaitFor(() => Core.HostJobManager.ListHostJobs(new HostJobFilter { PushedToHost = true }).Items.Any());
            Assert.True(Logged("Pushing hosts PC-A from content server 'localhost'."));
        }

        [Fact]
        public void HostRuntime_GivesBootParamsAndJobData()
        {
            var guid = Guid.NewGuid();
            var host = Host("PC-A", HostGroup(), HardwareType(), guid);
            var bootImage = Core.BootImageManager.AddBootImage(new BootImageAttributes { Name = "PE" }, true);
            // An unknown GUID gives boot parameters with no host and no job status rather than an
            // error.
            var unknown = Core.HostRuntimeManager.GetHostBootParams(Guid.NewGuid());
            Assert.Null(unknown.Host);
            Assert.Null(unknown.JobStatus);
            var known = Core.HostRuntimeManager.GetHostBootParams(guid);
            // With no job yet, the host gets NoJobs and the default boot image just added.
            Assert.Equal(new object[] { host, JobStatus.NoJobs, bootImage }, new object[] { known.Host.ID, known.JobStatus, known.DefaultBootImage.ID });

            // An AvailableTime a minute in the past makes the job due at once.
            Core.HostJobManager.CreateDeploymentJob(new DeploymentJobConfig { HostIDs = new[] { host }, Name = "Deploy", AvailableTime = DateTime.UtcNow.AddMinutes(-1) });
            var data = Core.HostRuntimeManager.GetHostJobData(guid);
            var job = (DeploymentJob)data.Job;
            Assert.Equal(new object[] { host, false, "Group sequence" }, new object[] { data.HostID, data.JobAlreadyRunning, job.Sequences.Single().Name });
            // Fetching the job data started the job, moving it from Pending to Running. The host's
            // group supplies the sequence.
            Assert.Equal(HostJobState.Running, Core.HostRuntimeManager.GetHostJobState(job.JobID));
            // A host that boots again while its job runs gets that job, marked as already running.
            var again = Core.HostRuntimeManager.GetHostJobData(guid);
            Assert.Equal(new object[] { true, job.JobID }, new object[] { again.JobAlreadyRunning, ((DeploymentJob)again.Job).JobID });

            // Completion is reported by host ID, not job ID, and sets the running job's state.
            Core.HostRuntimeManager.CompleteHostJob(host, HostJobState.Succeeded);
            Assert.Equal(HostJobState.Succeeded, Core.HostRuntimeManager.GetHostJobState(job.JobID));
            // The succeeded job stays stored, and the host's next due job still boots.
            Core.HostJobManager.CreateDeploymentJob(new DeploymentJobConfig { HostIDs = new[] { host }, Name = "Update", AvailableTime = DateTime.UtcNow.AddMinutes(-1) });
            Assert.Equal(JobStatus.Pending, Core.HostRuntimeManager.GetHostBootParams(guid).JobStatus);
        }

        [Fact]
        public void AgentRuntime_ReplacesNetworkInterfacesAndReportsPendingJobs()
        {
            var guid = Guid.NewGuid();
            var group = HostGroup();
            var host = Host("PC-A", group, HardwareType(), guid);
            var agent = Core.AccessToAllAgentRuntimeManager;
            agent.SetNetworkInterfaces(guid, new[] { Nic("eth0", "00:11:22:33:44:55", "192.168.5.10") });
            agent.SetNetworkInterfaces(guid, new[] { Nic("eth1", "00:11:22:33:44:66", "10.1.2.3") });
            // The second call replaces rather than adds: only eth1 remains on the host.
            Assert.Equal("eth1", NicName(host));
            Assert.Equal("10.1.2.255", Core.HostGroupManager.ListHostGroupBroadcastAddresses(new HostGroupBroadcastAddressFilter { HostGroupIDs = new List<int> { group } }).Items.Single().BroadcastAddress.ToString());

            Assert.Equal(JobStatus.NoJobs, agent.GetHostBootParams(guid).JobStatus);
            Core.HostJobManager.CreateDeploymentJob(new DeploymentJobConfig { HostIDs = new[] { host }, Name = "Deploy", AvailableTime = DateTime.UtcNow.AddMinutes(-1) });
            // A due job turns the agent's status from NoJobs to Pending.
            Assert.Equal(JobStatus.Pending, agent.GetHostBootParams(guid).JobStatus);
        }

        [Fact]
        public void RestJobStatus_FollowsTheDuePendingJob()
        {
            var guid = Guid.NewGuid();
            var host = Host("PC-A", HostGroup(), HardwareType(), guid);
            Core.HostJobManager.CreateDeploymentJob(new DeploymentJobConfig { HostIDs = new[] { host }, Name = "Later", AvailableTime = DateTime.UtcNow.AddDays(1) });
            // A job available a day from now is not due yet, so the status stays NoJobs.
            Assert.Equal(JobStatus.NoJobs, Core.HostRuntimeManagerREST.GetJobStatus(guid.ToString()));
            Core.HostJobManager.CreateDeploymentJob(new DeploymentJobConfig { HostIDs = new[] { host }, Name = "Now", AvailableTime = DateTime.UtcNow.AddMinutes(-1) });
            // The GUID string is matched regardless of case: the upper-case form finds the same
            // host.
            Assert.Equal(JobStatus.Pending, Core.HostRuntimeManagerREST.GetJobStatus(guid.ToString().ToUpper()));
            // An unknown GUID gives null rather than NoJobs.
            Assert.Null(Core.HostRuntimeManagerREST.GetJobStatus(Guid.NewGuid().ToString()));
        }

        [Fact]
        public void Packages_TakeTheirResourcesFromTheirFolder()
        {
            var id = Core.PackageManager.CreatePackage();
            var folder = Core.PackageManager.GetPackageSourcePath(id);
            // The source folder is the package ID under the configured package root.
            Assert.Equal(Path.Combine(Config.PackageRootPath, id), folder);
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "drivers")).FullName, "a.inf"), "abc");

            // The first update of the package records revision 1.
            Assert.Equal(1, Core.PackageManager.UpdatePackages(id).Single().Revision);
            Assert.Equal(1, Core.PackageManager.GetPackage(id).Revision);
            var resources = Core.PackageManager.GetPackageResourceSummary(id, 1).ResourceInfos.OrderBy(x => x.Path).ToList();
            // Resources list the subfolder itself as well as its file, with paths relative to the
            // package folder. The file's size is the three bytes of abc.
            Assert.Equal(new[] { "drivers", Path.Combine("drivers", "a.inf") }, resources.Select(x => x.Path));
            Assert.Equal(3, resources[1].Size);
            // A second CreatePackage gives a different ID.
            Assert.NotEqual(id, Core.PackageManager.CreatePackage());
        }

        [Fact]
        public void PackageDistribution_AllocatesTheGroupsPackagesToItsContentServers()
        {
            int one = ContentServer("localhost"), two = ContentServer("127.0.0.1");
            Host("PC-A", HostGroup("Lab", new[] { one, two }), HardwareType());
            var package = Core.VirtualOSManager.ListVirtualOperatingSystems().Items.Single().Package.ID;
            Core.Start();
            var filter = new DistributedPackageFilter { PackageIDs = new[] { package } };
            // The pass must create one Sequenced row per content server of the group, two here:
            // one for each of one and two.
            WaitFor(() => Core.PackageDistributionManager.ListDistributedPackages(filter).Items.Count(x => x.State == PackageDistributionState.Sequenced) == 2);
            Assert.Equal(new[] { one, two }, Core.PackageDistributionManager.ListDistributedPackages(filter).Items.Select(x => x.ContentServerID).OrderBy(x => x));
        }

        [Fact]
        public void ConfigEntries_AreSeededListedAndUpdated_AndGlobalConfigReadsThem()
        {
            var entries = Core.ConfigManager.ListConfigEntries().Items.ToDictionary(x => x.Name, x => x.Value);
            // Ten entries are seeded.
            Assert.Equal(10, entries.Count);
            Assert.Equal(("7", "2:00", "5555", "1048576"), (entries["JobSummaryStateSpanInDays"], entries["LogEntryCleanupTime"], entries["MulticastCommandPort"], entries["MulticastMinimumFileSize"]));
            var entry = Core.ConfigManager.ListConfigEntries().Items.Single(x => x.Name == "JobSummaryStateSpanInDays");
            Assert.True(Core.ConfigManager.UpdateConfigEntry(entry.ID, new ConfigAttributes { Value = "14" }));
            Assert.Equal("14", Core.ConfigManager.GetConfigEntry(entry.ID).Value);
            // A new GlobalConfig on a fresh data access reads the updated 14, and parses 2:00 as
            // two hours.
            var config = new GlobalConfig(DataAccess.ConfigDataAccessFactory.CreateConfigDataAccess());
            Assert.Equal((14, new TimeSpan(2, 0, 0), 5555), (config.JobSummaryStateSpanInDays, config.LogEntryCleanupTime, config.MulticastCommandPort));
        }

        [Fact]
        public void Logs_AreAddedListedAndCleanedUp()
        {
            var guid = Guid.NewGuid();
            Host("PC-A", HostGroup(), HardwareType(), guid);
            // Dated 40 days back, this is the only entry old enough for cleanup.
            var old = new LogEntryAttributes { LogTime = DateTime.UtcNow.AddDays(-40), LogLevelName = "ERROR", Application = "Agent", Logger = "Old", Message = "old" };
            Core.LogManager.AddLogEntry(old, "PC-B", "user");
            Core.LogManager.AddLogEntriesByGuid(new[] { new LogEntryAttributes { LogTime = DateTime.Now, LogLevelName = "INFO", Application = "Agent", Logger = "New", Message = "new" } }, DateTime.Now, guid, "user");
            var entry = Core.LogManager.ListLogEntries(new LogEntryFilter { Logger = "New" }).Items.Single();
            // Logging by GUID resolves the system name PC-A from the host.
            Assert.Equal("PC-A", entry.SystemName);
            // The local DateTime.Now given is read back within a minute of UtcNow.
            Assert.True(Math.Abs((entry.LogTime - DateTime.UtcNow).TotalMinutes) < 1);
            Assert.Equal(new[] { "New", "Old" }, Core.LogManager.ListLoggerEntries().Select(x => x.Logger).OrderBy(x => x));

            // Manual cleanup deletes exactly the old entry.
            Assert.Equal(1, Core.LogManager.CleanupLogEntries());
            Core.LogManager.AddLogEntry(old, "PC-B", "user");
            // With the old entry added again and the cleanup time set to 0:00, the scheduled pass
            // after Core.Start removes it, leaving only the new entry.
            Setting("LogEntryCleanupTime", "0:00");
            Core.Start();
            WaitFor(() => Core.LogManager.ListLogEntries().NumItemsTotal == 1);
            // Deleting all entries older than a minute from now removes the one left.
            Assert.Equal(1, Core.LogManager.DeleteLogEntries(DateTime.UtcNow.AddMinutes(1)));
        }

        [Fact]
        public void PackageCleanup_RemovesUnreferencedPackagesAndStrayFolders()
        {
            // The system action references its package, so this is the package that must survive.
            var kept = Core.SystemActionManager.GetSystemAction(Core.SystemActionManager.AddSystemAction(new SystemActionAttributes { Name = "Reboot", PowerShellCodeBlock = "Restart-Computer" })).Package.ID;
            Core.PackageManager.CreatePackage();
            Directory.CreateDirectory(Path.Combine(Config.PackageRootPath, "stray"));
            // A maximum age of -1 makes the unreferenced package created above old enough at once.
            Setting("MaxAgePackageNotReferenced", "-1");

            Assert.Equal(0, Core.PackageManager.CleanupPackages());
            Assert.Equal(new[] { kept }, Core.PackageManager.ListPackages().Items.Select(x => x.ID));
            // The unreferenced package's folder and the stray folder are gone from disk, leaving
            // only the kept package's folder.
            Assert.Equal(new[] { kept }, Directory.GetDirectories(Config.PackageRootPath).Select(Path.GetFileName));
        }

        [Fact]
        public void Permissions_FilterHostGroupsAndGiveRolesOfTheCaller()
        {
            var allowed = HostGroup("Allowed");
            HostGroup("Other");
            Assert.Equal(Role.Administrator, Core.PermissionManager.GetRolesForUser());
            var profile = Core.PermissionManager.AddPermissionProfile(new PermissionProfileAttributes { SID = "S-1-5-21-7-7-7-1001", Roles = Role.User, HostGroupIDs = new[] { allowed } });
            // Two profiles: the administrator's from the CoreTest constructor and the one just
            // added.
            Assert.Equal(2, Core.PermissionManager.ListPermissionProfiles().NumItemsTotal);

            // Reassigning Caller makes every later call in this test run as this user.
            Caller = Principal("S-1-5-21-7-7-7-1001");
            var user = Core.PermissionManager.GetUserPermissionProfile();
            Assert.Equal(new object[] { Role.User, false, "Allowed" }, new object[] { user.Role, user.HasAccessToAllHostGroups, user.HostGroupNames.Single() });
            // The host group list is filtered by the caller's profile, so Other is hidden.
            Assert.Equal(new[] { allowed }, Core.HostGroupManager.ListHostGroups().Items.Select(x => x.ID));
            Assert.Equal(profile, Core.PermissionManager.GetPermissionProfile(profile).ID);
        }

        [Fact]
        public void LicenseInfo_IsTheOneTheCoreWasBuiltWith()
        {
            var license = License(hosts: 3);
            using (var core = new ServerCore(Config, license))
                Assert.Same(license, core.LicenseManager.GetLicenseInfo());
        }

        [Fact]
        public void ServerRuntime_ReportsVersionAndManagedHosts()
        {
            Host("PC-A", HostGroup(), HardwareType());
            var data = Core.ServerRuntimeManager.GetRuntimeData();
            // The server reports the machine name, version 6.0, no instance name and the one host
            // created above.
            Assert.Equal(new object[] { Environment.MachineName, "6.0", null, 1 }, new object[] { data.ServerName, data.Version, data.InstanceName, data.NumManagedHosts });
        }
    }
}
