using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using LoggingEvent = log4net.Core.LoggingEvent;
using Level = log4net.Core.Level;
using Velvenor.NetCim6.Client;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.ContentServerManagement;
using Velvenor.NetCim6.Common.DeploymentSequenceManagement;
using Velvenor.NetCim6.Common.HardwareTypeManagement;
using Velvenor.NetCim6.Common.HostGroupManagement;
using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.Common.HostRuntimeManagement;
using Velvenor.NetCim6.Common.Licensing;
using Velvenor.NetCim6.Common.Permission;
using Velvenor.NetCim6.Common.VirtualOSManagement;
using Velvenor.NetCim6.Core;
using Velvenor.NetCim6.DataAccess;
using Velvenor.NetCim6.Tests;
using Velvenor.NetCim6.Wcf;
using WindowsSignIn;
using Xunit;

// Mono finds the contract of a "*" client endpoint by name in the loaded assemblies, in load order, reading all types
// of each; Core's WIF-based classes can't be read under Mono. These forwarders answer before Core is reached.
[assembly: TypeForwardedTo(typeof(IWcfNetCimServer))]
[assembly: TypeForwardedTo(typeof(IWcfNetCimServerPublic))]

namespace Velvenor.NetCim6.Server.Tests
{
    /// <summary>
    /// The three services opened as the service opens them, over loopback (App.config), called through 009's proxies.
    /// They serve a NetCimServer whose core the test builds behind the licence check with a licence it makes.
    /// </summary>
    [Trait("Category", "Database")]
    public sealed class ServerTests : IDisposable
    {
        private static readonly Uri BaseAddress = new Uri(ConfigurationManager.AppSettings["BaseAddress"]);
        private readonly TestDatabase db = new TestDatabase();
        private readonly NetCimServer server = new NetCimServer();
        private ServerCore core;
        private WcfNetCimServerHosts hosts;

        static ServerTests() => CallerIdentity.Install();

        [Fact]
        public void TheServiceStart_RefusesWithoutALicence_AndServesNothing()
        {
            Assert.Equal("ReadLicenseKey failed", Assert.Throws<NetCimLicensingException>(() => new Service().Start()).Message);
            Assert.Throws<NetCimCommunicationException>(() => Rest().GetJobStatus(Guid.NewGuid().ToString()));
        }

        [Fact]
        public void HostGroupsAndHosts_AreAddedListedAndFetched_AndFaultsComeBackTyped()
        {
            Serve();
            using (var proxy = new NetCimServerProxy())
            {
                var group = proxy.HostGroupManager.AddHostGroup(GroupAttributes());
                var attributes = new HostAttributes { Name = "PC-A", BiosGuid = Guid.NewGuid(), HostGroupID = group, HardwareTypeID = HardwareType() };
                var host = proxy.HostManager.AddHost(attributes);
                Assert.Equal("Lab", proxy.HostGroupManager.ListHostGroups().Items.Single().Name);
                Assert.Equal(host, proxy.HostManager.ListHosts().Items.Single().ID);
                Assert.Equal(attributes.BiosGuid, proxy.HostManager.GetHost(host).BiosGuid);
                Assert.Equal(ErrorCode.HostNameAlreadyExists, Assert.Throws<NetCimBusinessException>(() => proxy.HostManager.AddHost(attributes)).ErrorCode);
            }
        }

        [Fact]
        public void ALimitedCore_ServesHosts_AndRefusesTheRest()
        {
            Serve(limited: true);
            using (var proxy = new NetCimServerProxy())
            {
                Assert.Empty(proxy.HostManager.ListHosts().Items);
                Assert.Equal("LicensedNumberOfHostsExceeded", Assert.Throws<NetCimLicensingException>(() => proxy.LogManager.ListLogEntries()).Message);
            }
            Assert.Equal("LicensedNumberOfHostsExceeded", Assert.Throws<NetCimException>(() => Rest().GetJobStatus(Guid.NewGuid().ToString())).Message);
        }

        [Fact]
        public void ThePublicService_ReplacesTheInterfacesOfTheHostWithThatBiosGuid()
        {
            Serve();
            var guid = Guid.NewGuid();
            var host = Host(guid);
            using (var agent = new NetCimServerPublicProxy())
                agent.SetNetworkInterfaces(guid, new[] { new NetworkInterfaceAttributes { Name = "eth1", MacAddress = new MacAddress("00:11:22:33:44:66"), Configurations = new[] { new IPConfiguration { Address = IPAddress.Parse("10.1.2.3"), SubnetMask = IPAddress.Parse("255.255.255.0") } } } });
            var reader = NetworkInterfaceDataAccessFactory.CreateNetworkInterfaceDataAccess(PermissionDataAccessFactory.CreateOpenRuntimePermissionReader());
            Assert.Equal("eth1", reader.ListNetworkInterfaces(new NetworkInterfaceFilter { HostIDs = new List<int> { host } }).Items.Single().Name);
        }

        [Fact]
        public void TheRestJobStatus_IsPendingForAHostWithADueJob_AndNullForAnUnknownGuid()
        {
            Serve();
            var guid = Guid.NewGuid();
            core.HostJobManager.CreateDeploymentJob(new DeploymentJobConfig { HostIDs = new[] { Host(guid) }, Name = "Deploy", AvailableTime = DateTime.UtcNow.AddMinutes(-1) });
            Assert.Equal(JobStatus.Pending, Rest().GetJobStatus(guid.ToString()));
            Assert.Null(Rest().GetJobStatus(Guid.NewGuid().ToString()));
        }

        [Fact]
        public void TheRemoteLogAppender_SendsEventsThatTheLogManagerLists()
        {
            Serve();
            var appender = new NetCimRemoteLogAppender { BufferSize = 0 };
            appender.ActivateOptions();
            appender.DoAppend(new LoggingEvent(typeof(ServerTests), null, "Agent", Level.Warn, "disk almost full", null));
            var entry = core.LogManager.ListLogEntries().Items.Single(e => e.Message == "disk almost full");
            Assert.Equal(("Agent", Common.LogManagement.LogLevel.Warning), (entry.Logger, entry.LogLevel));
        }

        private void Serve(bool limited = false)
        {
            var config = new AppConfig { NetCimVersion = "6.0", PackageRootPath = db.Folder, NetCimEntitiesConnectionString = ConfigurationManager.ConnectionStrings["NetCimEntities"].ConnectionString };
            core = new ServerCore(config, new LicenseInfo { Customer = "Test", EditionType = EditionType.Standard, LicenseStart = DateTime.UtcNow.Date, LicenseEnd = DateTime.UtcNow.Date.AddDays(30), NumHosts = 10, NumContentServers = 5, IsValid = true });
            core.PermissionManager.AddPermissionProfile(new PermissionProfileAttributes { SID = ConfigurationManager.AppSettings["CallerSid"], Roles = Role.Administrator, HasAccessToAllHostGroups = true, HostGroupIDs = new int[0] });
            // Behind the licence check: the server's core is the one built here, not one Start picks by the licence.
            typeof(NetCimServer).GetField("serverCore", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(server, limited ? new LimitedServerCore(core, "LicensedNumberOfHostsExceeded") : (IServerCore)core);
            hosts = NetCimService.OpenHosts(server, BaseAddress);
        }

        private static NetCimServerRESTProxy Rest() => new NetCimServerRESTProxy(BaseAddress.Host, BaseAddress.Port);

        private HostGroupAttributes GroupAttributes()
        {
            var attributes = new VirtualOSAttributes { Name = "Windows 10", OSVersion = OSVersion.Win10, OSArchitecture = OSArchitecture.x64 };
            var os = core.VirtualOSManager.AddVirtualOS(attributes);
            core.VirtualOSManager.UpdateVirtualOS(os, attributes, new[] { new VirtualOSVersionAttributes { Version = 1 } });
            var sequence = core.DeploymentSequenceManager.AddDeploymentSequence(new DeploymentSequenceAttributes { Name = "Sequence", VirtualOSVersionID = core.VirtualOSManager.GetVirtualOS(os).Versions.Single().ID });
            return new HostGroupAttributes
            {
                Name = "Lab",
                HostPassword = new HashValue { NewValue = "secret", OverwriteExistingValue = true },
                ContentServerIDs = new List<int> { core.ContentServerManager.AddContentServer(new ContentServerAttributes { InternalName = "localhost" }) },
                DeploymentSequenceAssignments = new List<DeploymentSequenceAssignment> { new DeploymentSequenceAssignment { DeploymentSequenceID = sequence } }
            };
        }

        private int HardwareType() => core.HardwareTypeManager.AddHardwareType(new HardwareTypeAttributes { Name = "Hardware" });

        private int Host(Guid guid) =>
            core.HostManager.AddHost(new HostAttributes { Name = "PC-A", BiosGuid = guid, HostGroupID = core.HostGroupManager.AddHostGroup(GroupAttributes()), HardwareTypeID = HardwareType() });

        public void Dispose()
        {
            hosts?.Close();
            server.Stop();
            server.Dispose();
            db.Dispose();
        }

        private class Service : NetCimService
        {
            public void Start() => OnStart(null);
        }
    }
}
