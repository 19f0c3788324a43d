/*
 * Integration tests that open the server's services through the HostedServer base and call them
 * over the wire with the client proxies and a REST proxy. Each test except the first calls Serve,
 * optionally limited, before using a proxy. The first test calls no Serve and checks that a
 * licence-less start throws and leaves nothing answering. Core gives direct access to the managers
 * the services use, so tests seed or read data without going through a proxy.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Runtime.CompilerServices;
using LoggingEvent = log4net.Core.LoggingEvent;
using Level = log4net.Core.Level;
using Velvenor.NetCim6.Client;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.Common.HostRuntimeManagement;
using Velvenor.NetCim6.Core;
using Velvenor.NetCim6.Tests;
using Velvenor.NetCim6.Wcf;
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
    public sealed class ServerTests : HostedServer
    {
        [Fact]
        public void TheServiceStart_RefusesWithoutALicence_AndServesNothing()
        {
            // OnStart is protected, so the nested Service subclass exposes it; after the licensing
            // failure, the next line checks that no REST endpoint is answering.
            Assert.Equal("ReadLicenseKey failed", Assert.Throws<NetCimLicensingException>(() => new Service().Start()).Message);
            Assert.Throws<NetCimCommunicationException>(() => Rest().GetJobStatus(Guid.NewGuid().ToString()));
        }

        [Fact]
        public void HostGroupsAndHosts_AreAddedListedAndFetched_AndFaultsComeBackTyped()
        {
            Serve();
            using (var proxy = new NetCimServerProxy())
            {
                // AddHostGroup returns the new group's ID, which the host attributes then
                // reference as HostGroupID.
                var group = proxy.HostGroupManager.AddHostGroup(GroupAttributes("Lab", new[] { ContentServer() }));
                var attributes = new HostAttributes { Name = "PC-A", BiosGuid = Guid.NewGuid(), HostGroupID = group, HardwareTypeID = HardwareType() };
                var host = proxy.HostManager.AddHost(attributes);
                Assert.Equal("Lab", proxy.HostGroupManager.ListHostGroups().Items.Single().Name);
                Assert.Equal(host, proxy.HostManager.ListHosts().Items.Single().ID);
                Assert.Equal(attributes.BiosGuid, proxy.HostManager.GetHost(host).BiosGuid);
                // A second add with the same attributes must arrive as a NetCimBusinessException
                // carrying HostNameAlreadyExists, so service faults are expected back as typed
                // client exceptions.
                Assert.Equal(ErrorCode.HostNameAlreadyExists, Assert.Throws<NetCimBusinessException>(() => proxy.HostManager.AddHost(attributes)).ErrorCode);
            }
        }

        [Fact]
        public void ALimitedCore_ServesHosts_AndRefusesTheRest()
        {
            // With the limited core, host listing still works, while log listing and the REST job
            // status fail with LicensedNumberOfHostsExceeded; the REST proxy raises it only as the
            // base NetCimException.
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
            // Host registers a host with this BIOS GUID and returns its ID; the agent proxy
            // addresses the host by GUID only, and NicName reads the result back by ID.
            var host = Host(guid);
            using (var agent = new NetCimServerPublicProxy())
                agent.SetNetworkInterfaces(guid, new[] { Nic("eth1", "00:11:22:33:44:66", "10.1.2.3") });
            Assert.Equal("eth1", NicName(host));
        }

        [Fact]
        public void TheRestJobStatus_IsPendingForAHostWithADueJob_AndNullForAnUnknownGuid()
        {
            Serve();
            var guid = Guid.NewGuid();
            // An AvailableTime one minute in the past makes the job already due, so its host's
            // GUID reports Pending; a GUID with no host gives null rather than a fault.
            Core.HostJobManager.CreateDeploymentJob(new DeploymentJobConfig { HostIDs = new[] { Host(guid) }, Name = "Deploy", AvailableTime = DateTime.UtcNow.AddMinutes(-1) });
            Assert.Equal(JobStatus.Pending, Rest().GetJobStatus(guid.ToString()));
            Assert.Null(Rest().GetJobStatus(Guid.NewGuid().ToString()));
        }

        [Fact]
        public void TheRemoteLogAppender_SendsEventsThatTheLogManagerLists()
        {
            Serve();
            // The entry is read right after DoAppend with no flush, relying on a buffer size of
            // zero; ActivateOptions runs after the properties are set.
            var appender = new NetCimRemoteLogAppender { BufferSize = 0, LogServer = BaseAddress.Host, Port = BaseAddress.Port };
            appender.ActivateOptions();
            appender.DoAppend(new LoggingEvent(typeof(ServerTests), null, "Agent", Level.Warn, "disk almost full", null));
            var entry = Core.LogManager.ListLogEntries().Items.Single(e => e.Message == "disk almost full");
            // log4net's Warn is expected as the server's LogLevel.Warning, with the logger name
            // kept.
            Assert.Equal(("Agent", Common.LogManagement.LogLevel.Warning), (entry.Logger, entry.LogLevel));
        }

        /// <summary>
        /// A new proxy on each call, aimed at the host and port the services listen on.
        /// </summary>
        private static NetCimServerRESTProxy Rest() => new NetCimServerRESTProxy(BaseAddress.Host, BaseAddress.Port);

        /// <summary>
        /// Every host made this way is named PC-A in a group named Lab; only the BIOS GUID differs.
        /// </summary>
        private int Host(Guid guid) => Host("PC-A", HostGroup("Lab", new[] { ContentServer() }), HardwareType(), guid);

        /// <summary>
        /// Exposes NetCimService's protected OnStart, passing null as the start arguments.
        /// </summary>
        private class Service : NetCimService
        {
            public void Start() => OnStart(null);
        }
    }
}
