/*
 * Exposes the server's management operations as a single WCF service object. Each public method
 * forwards its arguments unchanged to the matching manager, reached through the INetCimServer
 * given to the constructor, and returns that manager's result as is. Every call runs inside
 * ExecuteFunction or ExecuteAction. These helpers turn a NetCimException into a
 * FaultException<WcfFaultMessage>, and they first wrap any other exception in a NetCimException
 * reading "Unexpected error.". The only shared state is the read-only INetCimServer reference, and
 * nothing here validates, caches or pages data on its own.
 */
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
using Velvenor.NetCim6.Common.Licensing;
using Velvenor.NetCim6.Common.LogManagement;
using Velvenor.NetCim6.Common.PackageManagement;
using Velvenor.NetCim6.Common.Permission;
using Velvenor.NetCim6.Common.ServerRuntimeManagement;
using Velvenor.NetCim6.Common.SystemActionManagement;
using Velvenor.NetCim6.Common.VirtualOSManagement;
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using BootImageManagement = Velvenor.NetCim6.Common.BootImageManagement;
using ContentServerManagement = Velvenor.NetCim6.Common.ContentServerManagement;
using DeploymentActionManagement = Velvenor.NetCim6.Common.DeploymentActionManagement;
using DeploymentSequenceManagement = Velvenor.NetCim6.Common.DeploymentSequenceManagement;
using DriverCollectionManagement = Velvenor.NetCim6.Common.DriverCollectionManagement;
using HardwareTypeManagement = Velvenor.NetCim6.Common.HardwareTypeManagement;
using HostGroupManagement = Velvenor.NetCim6.Common.HostGroupManagement;
using HostJobManagement = Velvenor.NetCim6.Common.HostJobManagement;
using HostManagement = Velvenor.NetCim6.Common.HostManagement;
using HostRuntimeManagement = Velvenor.NetCim6.Common.HostRuntimeManagement;
using Licensing = Velvenor.NetCim6.Common.Licensing;
using LogManagement = Velvenor.NetCim6.Common.LogManagement;
using PackageManagement = Velvenor.NetCim6.Common.PackageManagement;
using Permission = Velvenor.NetCim6.Common.Permission;
using ServerRuntimeManagement = Velvenor.NetCim6.Common.ServerRuntimeManagement;
using SystemActionManagement = Velvenor.NetCim6.Common.SystemActionManagement;

namespace Velvenor.NetCim6.Wcf
{
    /// <summary>
    /// InstanceContextMode.Single makes WCF send every request from every client to one shared
    /// instance. ConcurrencyMode.Multiple lets those requests run on several threads at once
    /// without WCF serializing them. The class keeps no mutable state of its own, so whether
    /// concurrent calls stay consistent depends on the INetCimServer and its managers. Any field
    /// added here would be shared by all clients and threads at the same time.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class WcfNetCimServer : IConfigManager, IContentServerManager, IDeploymentSequenceManager,
        IDriverCollectionManager, IHardwareTypeManager,
        IHostGroupManager, IHostJobManager, IHostManager, IHostRuntimeManager,
        ILicenseManager, ILogManager, IPackageDistributionManager, IPermissionManager,
        IBootImageManager, IDeploymentActionManager, ISystemActionManager, IServerRuntimeManager, IWcfNetCimServer,
        IPackageManager, IVirtualOSManager
    {
        /// <summary>
        /// Assigned once in the constructor, which rejects null, and never reassigned. Each
        /// delegate reads a manager property from it on every call rather than caching the manager,
        /// so each request uses whatever that property returns at that moment.
        /// </summary>
        private readonly INetCimServer netCimServer;

        #region IConfigManager Members
        /// <summary>
        /// Lists configuration entries by passing filter, ordering, skip and take straight to the
        /// config manager. This method neither checks nor clamps skip and take, so negative or very
        /// large values reach the manager exactly as the caller sent them.
        /// </summary>
        public ListResult<ConfigEntry> ListConfigEntries(ConfigEntryFilter filter = null,
            IEnumerable<OrderDefinition<ConfigEntryPropertyName>> orderDefinitions = null,
            int skip = 0, int take = 1000)
        {
            // The lambda captures the parameters and reads netCimServer.ConfigManager inside the
            // try block. An exception thrown while getting the manager therefore becomes a fault,
            // just like one thrown by the call itself.
            return ExecuteFunction(() =>
            {
                return netCimServer.ConfigManager.ListConfigEntries(filter, orderDefinitions, skip, take);
            });
        }

        /// <summary>
        /// Returns whatever the manager returns for the id, including null. An unknown id reaches
        /// the client as a fault only if the manager throws for it.
        /// </summary>
        public ConfigEntry GetConfigEntry(int id)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.ConfigManager.GetConfigEntry(id);
            });
        }

        /// <summary>
        /// The boolean comes straight from the manager and gets no meaning here. A false result
        /// reaches the client as a normal reply, not as a fault.
        /// </summary>
        public bool UpdateConfigEntry(int id, ConfigAttributes attributes)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.ConfigManager.UpdateConfigEntry(id, attributes);
            });
        }
        #endregion

        #region IContentServerManager Members

        /// <summary>
        /// Follows the same forwarding pattern as the other list methods: filter and
        /// orderDefinitions default to null and are passed on as null, with no default filter or
        /// ordering put in their place.
        /// </summary>
        public ListResult<ContentServerManagement.ContentServer> ListContentServers(
            ContentServerManagement.ContentServerFilter filter = null,
            IEnumerable<OrderDefinition<ContentServerManagement.ContentServerPropertyName>> orderDefinitions = null,
            int skip = 0, int take = 1000)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.ContentServerManager.ListContentServers(filter, orderDefinitions, skip, take);
            });
        }

        public ContentServerManagement.ContentServer GetContentServer(int id)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.ContentServerManager.GetContentServer(id);
            });
        }

        /// <summary>
        /// Returns the int the manager produces for the new content server. No value is made up
        /// here, so if the manager throws, the client gets a fault instead of an id.
        /// </summary>
        public int AddContentServer(ContentServerManagement.ContentServerAttributes attributes)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.ContentServerManager.AddContentServer(attributes);
            });
        }

        public bool UpdateContentServer(int id, ContentServerManagement.ContentServerAttributes attributes)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.ContentServerManager.UpdateContentServer(id, attributes);
            });
        }

        /// <summary>
        /// Has no result, so it goes through ExecuteAction. The client sees success only if the
        /// manager call returns without throwing.
        /// </summary>
        public void DeleteContentServer(int id)
        {
            ExecuteAction(() =>
            {
                netCimServer.ContentServerManager.DeleteContentServer(id);
            });
        }

        /// <summary>
        /// The ids sequence is enumerated, if at all, by the manager inside the try block. An
        /// exception raised by a lazily built sequence from a C# caller therefore also becomes a
        /// fault. The resulting dictionary is returned unchanged.
        /// </summary>
        public IDictionary<int, bool> CheckContentServersOnline(IEnumerable<int> ids)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.ContentServerManager.CheckContentServersOnline(ids);
            });
        }
        #endregion

        #region IDeploymentSequenceManager Members

        public ListResult<DeploymentSequenceManagement.DeploymentSequence> ListDeploymentSequences(
            DeploymentSequenceManagement.DeploymentSequenceFilter filter = null,
            IEnumerable<OrderDefinition<DeploymentSequenceManagement.DeploymentSequencePropertyName>> orderDefinitions = null,
            int skip = 0, int take = 1000)
        {
            return ExecuteFunction(() =>
            {
                // The ordering definitions pass through untouched, so how several definitions
                // combine into one sort order is decided by the deployment sequence manager.
                return netCimServer.DeploymentSequenceManager.ListDeploymentSequences(filter, orderDefinitions,
                    skip, take);
            });
        }

        public DeploymentSequenceManagement.DeploymentSequence GetDeploymentSequence(int id)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.DeploymentSequenceManager.GetDeploymentSequence(id);
            });
        }

        public int AddDeploymentSequence(DeploymentSequenceManagement.DeploymentSequenceAttributes attributes)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.DeploymentSequenceManager.AddDeploymentSequence(attributes);
            });
        }

        public bool UpdateDeploymentSequence(int id, DeploymentSequenceManagement.DeploymentSequenceAttributes attributes)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.DeploymentSequenceManager.UpdateDeploymentSequence(id, attributes);
            });
        }

        /// <summary>
        /// Deletes a single sequence by id, whereas driver collections, hardware types, boot images
        /// and system actions are deleted through params arrays of ids.
        /// </summary>
        public void DeleteDeploymentSequence(int id)
        {
            ExecuteAction(() =>
            {
                netCimServer.DeploymentSequenceManager.DeleteDeploymentSequence(id);
            });
        }
        #endregion

        #region IDriverCollectionManager Members

        public ListResult<DriverCollectionManagement.DriverCollection> ListDriverCollections(
            DriverCollectionManagement.DriverCollectionFilter filter = null,
            IEnumerable<OrderDefinition<DriverCollectionManagement.DriverCollectionPropertyName>> orderDefinitions = null,
            int skip = 0, int take = 1000)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.DriverCollectionManager.ListDriverCollections(filter, orderDefinitions, skip, take);
            });
        }

        public DriverCollectionManagement.DriverCollection GetDriverCollection(int id)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.DriverCollectionManager.GetDriverCollection(id);
            });
        }

        /// <summary>
        /// packageID defaults to null and is forwarded unchanged. What a missing package means for
        /// the new driver collection is decided by the manager, not here.
        /// </summary>
        public int AddDriverCollection(DriverCollectionManagement.DriverCollectionAttributes attributes,
            string packageID = null)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.DriverCollectionManager.AddDriverCollection(attributes, packageID);
            });
        }

        public bool UpdateDriverCollection(int id, DriverCollectionManagement.DriverCollectionAttributes attributes)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.DriverCollectionManager.UpdateDriverCollection(id, attributes);
            });
        }

        /// <summary>
        /// Because the parameter is params, a C# caller that passes no ids sends an empty array,
        /// not null. That array reaches the manager as is, with no check for empty or duplicate
        /// ids.
        /// </summary>
        public void DeleteDriverCollection(params int[] ids)
        {
            ExecuteAction(() =>
            {
                netCimServer.DriverCollectionManager.DeleteDriverCollection(ids);
            });
        }
        #endregion

        #region IHardwareTypeManager Members

        public ListResult<HardwareTypeManagement.HardwareType> ListHardwareTypes(
            HardwareTypeManagement.HardwareTypeFilter filter = null,
            IEnumerable<OrderDefinition<HardwareTypeManagement.HardwareTypePropertyName>> orderDefinitions = null,
            int skip = 0, int take = 1000)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.HardwareTypeManager.ListHardwareTypes(filter, orderDefinitions, skip, take);
            });
        }

        public HardwareTypeManagement.HardwareType GetHardwareType(int id)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.HardwareTypeManager.GetHardwareType(id);
            });
        }

        public int AddHardwareType(HardwareTypeManagement.HardwareTypeAttributes attributes)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.HardwareTypeManager.AddHardwareType(attributes);
            });
        }

        public bool UpdateHardwareType(int id, HardwareTypeManagement.HardwareTypeAttributes attributes)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.HardwareTypeManager.UpdateHardwareType(id, attributes);
            });
        }

        /// <summary>
        /// Same params behaviour as DeleteDriverCollection: calling DeleteHardwareTypes() forwards
        /// an empty array, and duplicates in the array are not removed first.
        /// </summary>
        public void DeleteHardwareTypes(params int[] ids)
        {
            ExecuteAction(() =>
            {
                netCimServer.HardwareTypeManager.DeleteHardwareTypes(ids);
            });
        }
        #endregion

        #region IHostGroupManager Members

        /// <summary>
        /// Host groups are listed with the same defaults as the other list methods: skip 0 and take
        /// 1000 when a C# caller omits them.
        /// </summary>
        public ListResult<HostGroupManagement.HostGroup> ListHostGroups(HostGroupManagement.HostGroupFilter filter = null,
            IEnumerable<OrderDefinition<HostGroupManagement.HostGroupPropertyName>> orderDefinitions = null,
            int skip = 0, int take = 1000)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.HostGroupManager.ListHostGroups(filter, orderDefinitions, skip, take);
            });
        }

        public HostGroupManagement.HostGroup GetHostGroup(int id)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.HostGroupManager.GetHostGroup(id);
            });
        }

        public int AddHostGroup(HostGroupManagement.HostGroupAttributes attributes)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.HostGroupManager.AddHostGroup(attributes);
            });
        }

        public bool UpdateHostGroup(int id, HostGroupManagement.HostGroupAttributes attributes)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.HostGroupManager.UpdateHostGroup(id, attributes);
            });
        }

        public void DeleteHostGroup(int id)
        {
            ExecuteAction(() =>
            {
                netCimServer.HostGroupManager.DeleteHostGroup(id);
            });
        }

        /// <summary>
        /// Takes the attributes first and the owning host group id second, the reverse of the
        /// id-then-attributes order used by the update methods. The manager receives them in that
        /// same order, and the returned int is the manager's.
        /// </summary>
        public int AddHostGroupBroadcastAddress(HostGroupManagement.HostGroupBroadcastAddressAttributes attributes,
            int hostGroupID)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.HostGroupManager.AddHostGroupBroadcastAddress(attributes, hostGroupID);
            });
        }

        /// <summary>
        /// Removes a broadcast address by its own id, not by host group id. It returns nothing, so
        /// success is known only from the absence of a fault.
        /// </summary>
        public void DeleteHostGroupBroadcastAddress(int id)
        {
            ExecuteAction(() =>
            {
                netCimServer.HostGroupManager.DeleteHostGroupBroadcastAddress(id);
            });
        }

        /// <summary>
        /// Unlike every other list method in this class, filter has no default value and must be
        /// written out by C# callers. An explicit null is still forwarded as is.
        /// </summary>
        public ListResult<HostGroupManagement.HostGroupBroadcastAddress> ListHostGroupBroadcastAddresses(
            HostGroupManagement.HostGroupBroadcastAddressFilter filter,
            IEnumerable<OrderDefinition<HostGroupBroadcastAddressPropertyName>> orderDefinitions = null,
            int skip = 0, int take = 1000)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.HostGroupManager.ListHostGroupBroadcastAddresses(filter, orderDefinitions,
                    skip, take);
            });
        }

        /// <summary>
        /// Forwards the id and the enabled flag in one call. Setting the same state twice produces
        /// no extra check here.
        /// </summary>
        public void SetHostGroupBroadcastAddressEnabledState(int id, bool enabled)
        {
            ExecuteAction(() =>
            {
                netCimServer.HostGroupManager.SetHostGroupBroadcastAddressEnabledState(id, enabled);
            });
        }

        /// <summary>
        /// Takes a host group id rather than a broadcast address id. The effect on that group's
        /// addresses is entirely up to the manager.
        /// </summary>
        public void ConsolidateHostGroupBroadcastAddresses(int hostGroupID)
        {
            ExecuteAction(() =>
            {
                netCimServer.HostGroupManager.ConsolidateHostGroupBroadcastAddresses(hostGroupID);
            });
        }

        #endregion

        #region IHostJobManager Members

        public ListResult<HostJobManagement.HostJob> ListHostJobs(HostJobManagement.HostJobFilter filter = null,
            IEnumerable<OrderDefinition<HostJobManagement.HostJobPropertyName>> orderDefinitions = null,
            int skip = 0, int take = 1000)
        {
            // Host jobs are listed through HostJobManager, not HostRuntimeManager, even though the
            // runtime manager also works with host job state further down.
            return ExecuteFunction(() =>
            {
                return netCimServer.HostJobManager.ListHostJobs(filter, orderDefinitions, skip, take);
            });
        }

        /// <summary>
        /// Returns nothing, not even a job id. A client learns about the created job only through
        /// other calls such as ListHostJobs or GetJobSummaryState.
        /// </summary>
        public void CreateDeploymentJob(HostJobManagement.DeploymentJobConfig jobConfig)
        {
            ExecuteAction(() =>
            {
                netCimServer.HostJobManager.CreateDeploymentJob(jobConfig);
            });
        }

        /// <summary>
        /// Mirrors CreateDeploymentJob with a RapidRecoveryJobConfig. The config object is passed
        /// through without inspection.
        /// </summary>
        public void CreateRapidRecoveryJob(HostJobManagement.RapidRecoveryJobConfig jobConfig)
        {
            ExecuteAction(() =>
            {
                netCimServer.HostJobManager.CreateRapidRecoveryJob(jobConfig);
            });
        }

        /// <summary>
        /// Cancels several jobs in one manager call. If the manager throws partway through, the
        /// client gets one fault for the whole batch.
        /// </summary>
        public void CancelHostJobs(IEnumerable<int> ids)
        {
            ExecuteAction(() =>
            {
                netCimServer.HostJobManager.CancelHostJobs(ids);
            });
        }

        /// <summary>
        /// Waking hosts is routed to HostJobManager rather than HostManager. The ids are host ids
        /// handed on unchanged.
        /// </summary>
        public void WakeUpHosts(IEnumerable<int> ids)
        {
            ExecuteAction(() =>
            {
                netCimServer.HostJobManager.WakeUpHosts(ids);
            });
        }

        /// <summary>
        /// Same shape as CheckContentServersOnline, but for hosts and served by the job manager.
        /// The returned dictionary maps each id to the manager's online flag.
        /// </summary>
        public IDictionary<int, bool> CheckHostsOnline(IEnumerable<int> ids)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.HostJobManager.CheckHostsOnline(ids);
            });
        }

        /// <summary>
        /// Takes no arguments and returns the manager's summary object directly.
        /// </summary>
        public HostJobManagement.JobSummaryState GetJobSummaryState()
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.HostJobManager.GetJobSummaryState();
            });
        }

        #endregion

        #region IHostManager Members

        public ListResult<HostManagement.Host> ListHosts(HostManagement.HostFilter filter = null,
            IEnumerable<OrderDefinition<HostManagement.HostPropertyName>> orderDefinitions = null,
            int skip = 0, int take = 1000)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.HostManager.ListHosts(filter, orderDefinitions, skip, take);
            });
        }

        /// <summary>
        /// Takes free-text searchCriteria instead of a typed filter and has no ordering argument.
        /// skip and take default to 0 and 1000, as in the list methods.
        /// </summary>
        public ListResult<HostManagement.Host> SearchHosts(string searchCriteria, int skip = 0, int take = 1000)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.HostManager.SearchHosts(searchCriteria, skip, take);
            });
        }

        public HostManagement.Host GetHost(int id)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.HostManager.GetHost(id);
            });
        }

        public int AddHost(HostManagement.HostAttributes attributes)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.HostManager.AddHost(attributes);
            });
        }

        public bool UpdateHost(int id, HostManagement.HostAttributes attributes)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.HostManager.UpdateHost(id, attributes);
            });
        }

        /// <summary>
        /// Single-host delete that forwards to HostManager.DeleteHost. Its sibling DeleteHosts
        /// calls a different manager method with an array.
        /// </summary>
        public void DeleteHost(int id)
        {
            ExecuteAction(() =>
            {
                netCimServer.HostManager.DeleteHost(id);
            });
        }

        /// <summary>
        /// Calling DeleteHosts() with no arguments from C# forwards an empty array. Both delete
        /// paths use ExecuteAction, so their errors reach the client in the same form.
        /// </summary>
        public void DeleteHosts(params int[] ids)
        {
            ExecuteAction(() =>
            {
                netCimServer.HostManager.DeleteHosts(ids);
            });
        }

        /// <summary>
        /// Takes an IEnumerable of host ids, not a params array. A null sequence is forwarded as
        /// null.
        /// </summary>
        public void ResetConfigChangedFlag(IEnumerable<int> ids)
        {
            ExecuteAction(() =>
            {
                netCimServer.HostManager.ResetConfigChangedFlag(ids);
            });
        }

        /// <summary>
        /// Returns the manager's stream object directly. Only the call that produces it is inside
        /// the try block, so an error raised later while the stream is read happens after this
        /// method has returned and is not converted here.
        /// </summary>
        public Stream PublishImportHostTemplate()
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.HostManager.PublishImportHostTemplate();
            });
        }

        /// <summary>
        /// The manager reads the incoming stream inside the try block, so errors while parsing it
        /// become faults. This method neither rewinds nor disposes the stream.
        /// </summary>
        public ICollection<HostManagement.ImportHostAttributes> ReadImportHostFile(Stream stream)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.HostManager.ReadImportHostFile(stream);
            });
        }

        /// <summary>
        /// Starts an import from the given attributes and returns the manager's handle object. The
        /// attributes sequence is consumed by the manager, not here.
        /// </summary>
        public HostManagement.ImportHostHandle ImportHosts(IEnumerable<HostManagement.HostAttributes> attributes)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.HostManager.ImportHosts(attributes);
            });
        }

        /// <summary>
        /// Looks up an import handle by Guid, the kind of object ImportHosts returns. A null result
        /// from the manager is passed on as null.
        /// </summary>
        public HostManagement.ImportHostHandle GetImportHostHandle(Guid handleID)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.HostManager.GetImportHostHandle(handleID);
            });
        }

        /// <summary>
        /// Returns the manager's sync summary object with no change.
        /// </summary>
        public HostManagement.HostSyncSummaryState GetHostSyncSummaryState()
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.HostManager.GetHostSyncSummaryState();
            });
        }

        #endregion

        #region IHostRuntimeManager Members

        /// <summary>
        /// Identifies the machine by its BIOS Guid. GetHostJobData and GetContentServerPackageMap
        /// do the same, while CompleteHostJob and ListAvailableContentServers take the numeric host
        /// id.
        /// </summary>
        public HostRuntimeManagement.HostBootParams GetHostBootParams(Guid biosGuid)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.HostRuntimeManager.GetHostBootParams(biosGuid);
            });
        }

        public HostRuntimeManagement.HostJobData GetHostJobData(Guid biosGuid)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.HostRuntimeManager.GetHostJobData(biosGuid);
            });
        }

        /// <summary>
        /// Reports a job's final state for a host. Completion is keyed by hostID, not by a host job
        /// id.
        /// </summary>
        public void CompleteHostJob(int hostID, HostJobManagement.HostJobState hostJobState)
        {
            ExecuteAction(() =>
            {
                netCimServer.HostRuntimeManager.CompleteHostJob(hostID, hostJobState);
            });
        }

        /// <summary>
        /// Takes hostID, packageID and revision together. Which content servers count as available
        /// for that revision is decided by the runtime manager.
        /// </summary>
        public ICollection<ContentServerManagement.ContentServer> ListAvailableContentServers(int hostID,
            string packageID, int revision)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.HostRuntimeManager.ListAvailableContentServers(hostID, packageID,
                    revision);
            });
        }

        /// <summary>
        /// The params array of package references lets a C# caller list several packages in one
        /// call. With no references given, the manager receives an empty array.
        /// </summary>
        public HostRuntimeManagement.ContentServerPackageMap GetContentServerPackageMap(Guid biosGuid,
            params HostRuntimeManagement.PackageReference[] packageReferences)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.HostRuntimeManager.GetContentServerPackageMap(biosGuid, packageReferences);
            });
        }

        /// <summary>
        /// T is inferred as the nullable HostJobState, so a null from the manager passes through
        /// ExecuteFunction unchanged. It reaches the client as null, not as a fault.
        /// </summary>
        public HostJobManagement.HostJobState? GetHostJobState(int hostJobID)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.HostRuntimeManager.GetHostJobState(hostJobID);
            });
        }
        #endregion

        #region ILicenseManager Members

        /// <summary>
        /// Returns the license manager's info object directly; no licensing rule is enforced in
        /// this class.
        /// </summary>
        public Licensing.LicenseInfo GetLicenseInfo()
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.LicenseManager.GetLicenseInfo();
            });
        }

        #endregion

        #region ILogManager Members

        /// <summary>
        /// Returns the whole collection without any skip or take, unlike ListLogEntries, which
        /// pages through the same forwarding pattern.
        /// </summary>
        public ICollection<LogManagement.LoggerEntry> ListLoggerEntries()
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.LogManager.ListLoggerEntries();
            });
        }

        public ListResult<LogManagement.LogEntry> ListLogEntries(
            LogManagement.LogEntryFilter filter = null,
            IEnumerable<OrderDefinition<LogManagement.LogEntryPropertyName>> orderDefinitions = null,
            int skip = 0, int take = 1000)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.LogManager.ListLogEntries(filter, orderDefinitions, skip, take);
            });
        }

        /// <summary>
        /// Passes deletingLimit through without converting its time zone. The returned int is
        /// whatever count the manager reports.
        /// </summary>
        public int DeleteLogEntries(DateTime deletingLimit)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.LogManager.DeleteLogEntries(deletingLimit);
            });
        }

        /// <summary>
        /// systemName and userName are forwarded as given, so the caller is responsible for
        /// supplying them; nothing here fills them in.
        /// </summary>
        public void AddLogEntry(LogManagement.LogEntryAttributes logEntry, string systemName, string userName)
        {
            ExecuteAction(() =>
            {
                netCimServer.LogManager.AddLogEntry(logEntry, systemName, userName);
            });
        }

        /// <summary>
        /// Adds a batch of entries with one system name and one user name for all of them. A
        /// failure anywhere in the batch produces a single fault.
        /// </summary>
        public void AddLogEntries(IEnumerable<LogManagement.LogEntryAttributes> logEntries, string systemName, string userName)
        {
            ExecuteAction(() =>
            {
                netCimServer.LogManager.AddLogEntries(logEntries, systemName, userName);
            });
        }

        /// <summary>
        /// Takes the caller's currentLocalTime and a BIOS Guid in place of a system name. Both are
        /// forwarded without conversion, so any adjustment of the time is up to the manager.
        /// </summary>
        public void AddLogEntriesByGuid(IEnumerable<LogManagement.LogEntryAttributes> logEntries,
            DateTime currentLocalTime, Guid biosGuid, string userName)
        {
            ExecuteAction(() =>
            {
                netCimServer.LogManager.AddLogEntriesByGuid(logEntries, currentLocalTime, biosGuid, userName);
            });
        }

        /// <summary>
        /// Takes no arguments and returns the manager's int unchanged.
        /// </summary>
        public int CleanupLogEntries()
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.LogManager.CleanupLogEntries();
            });
        }

        #endregion

        #region IPackageDistributionManager Members

        public ListResult<PackageManagement.DistributedPackage> ListDistributedPackages(
            PackageManagement.DistributedPackageFilter filter = null,
            IEnumerable<OrderDefinition<PackageManagement.DistributedPackagePropertyName>> orderDefinitions = null,
            int skip = 0, int take = 1000)
        {
            return ExecuteFunction(() =>
            {
                // Distributed packages are listed by the distribution manager, separately from
                // ListPackages on the package manager.
                return netCimServer.PackageDistributionManager.ListDistributedPackages(filter, orderDefinitions,
                    skip, take);
            });
        }

        /// <summary>
        /// Takes distributed package ids, the int ids of distribution records, not the string
        /// package ids used by the package manager.
        /// </summary>
        public void Distribute(params int[] distributedPackageIDs)
        {
            ExecuteAction(() =>
            {
                netCimServer.PackageDistributionManager.Distribute(distributedPackageIDs);
            });
        }

        /// <summary>
        /// Uses the same params id form as Distribute. An empty call forwards an empty array.
        /// </summary>
        public void Cancel(params int[] distributedPackageIDs)
        {
            ExecuteAction(() =>
            {
                netCimServer.PackageDistributionManager.Cancel(distributedPackageIDs);
            });
        }

        /// <summary>
        /// Passes both requiredState and newState. Whether a mismatch with the current state gives
        /// false or an exception is decided by the manager, and this method returns its boolean as
        /// is.
        /// </summary>
        public bool UpdateDistributedPackageState(int distributedPackageID,
            PackageManagement.PackageDistributionState requiredState,
            PackageManagement.PackageDistributionState newState, string errorMessage = null)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.PackageDistributionManager.UpdateDistributedPackageState(distributedPackageID,
                    requiredState, newState, errorMessage);
            });
        }

        /// <summary>
        /// Names the content server by string and the packages by string ids. The boolean result is
        /// the manager's.
        /// </summary>
        public bool AddDistributedPackages(string contentServerName, IEnumerable<string> packageIDs)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.PackageDistributionManager.AddDistributedPackages(contentServerName, packageIDs);
            });
        }

        /// <summary>
        /// Unlike most deletes in this class, this one returns a boolean from the manager instead
        /// of being void.
        /// </summary>
        public bool DeleteDistributedPackages(IEnumerable<int> ids)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.PackageDistributionManager.DeleteDistributedPackages(ids);
            });
        }
        #endregion

        #region IPermissionManager Members

        /// <summary>
        /// Takes no user argument, so which user's roles are returned is left to the permission
        /// manager. The result is a single Role value.
        /// </summary>
        public Permission.Role GetRolesForUser()
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.PermissionManager.GetRolesForUser();
            });
        }

        public ListResult<Permission.PermissionProfile> ListPermissionProfiles(
            Permission.PermissionProfileFilter filter = null,
            IEnumerable<OrderDefinition<Permission.PermissionProfilePropertyName>> orderDefinitions = null,
            int skip = 0, int take = 1000)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.PermissionManager.ListPermissionProfiles(filter, orderDefinitions, skip, take);
            });
        }

        public Permission.PermissionProfile GetPermissionProfile(int id)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.PermissionManager.GetPermissionProfile(id);
            });
        }

        public int AddPermissionProfile(Permission.PermissionProfileAttributes attributes)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.PermissionManager.AddPermissionProfile(attributes);
            });
        }

        public bool UpdatePermissionProfile(int id, Permission.PermissionProfileAttributes attributes)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.PermissionManager.UpdatePermissionProfile(id, attributes);
            });
        }

        public void DeletePermissionProfile(int id)
        {
            ExecuteAction(() =>
            {
                netCimServer.PermissionManager.DeletePermissionProfile(id);
            });
        }

        /// <summary>
        /// Forwards the account name as typed. A null result from the manager is passed back as
        /// null.
        /// </summary>
        public Permission.Account CheckAccountName(string accountName)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.PermissionManager.CheckAccountName(accountName);
            });
        }

        public Permission.Account FindAccountBySid(string sid)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.PermissionManager.FindAccountBySid(sid);
            });
        }

        /// <summary>
        /// resultLimit is passed through without any range check, so zero or negative limits reach
        /// the manager.
        /// </summary>
        public ICollection<Permission.Account> FindAccounts(string searchValue, int resultLimit)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.PermissionManager.FindAccounts(searchValue, resultLimit);
            });
        }

        /// <summary>
        /// Like GetRolesForUser, this takes no user argument and returns the manager's profile for
        /// the user it determines.
        /// </summary>
        public Permission.UserPermissionProfile GetUserPermissionProfile()
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.PermissionManager.GetUserPermissionProfile();
            });
        }

        #endregion

        #region IBootImageManager Members

        public ListResult<BootImageManagement.BootImage> ListBootImages(BootImageManagement.BootImageFilter filter = null,
            IEnumerable<OrderDefinition<BootImageManagement.BootImagePropertyName>> orderDefinitions = null,
            int skip = 0, int take = 1000)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.BootImageManager.ListBootImages(filter, orderDefinitions, skip, take);
            });
        }

        public BootImageManagement.BootImage GetBootImage(int id)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.BootImageManager.GetBootImage(id);
            });
        }

        /// <summary>
        /// isDefault defaults to false and packageID to null for C# callers that omit them. Both
        /// reach the manager unchanged.
        /// </summary>
        public int AddBootImage(BootImageManagement.BootImageAttributes attributes,
            bool isDefault = false, string packageID = null)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.BootImageManager.AddBootImage(attributes, isDefault, packageID);
            });
        }

        /// <summary>
        /// Marking one image as default is a separate call from UpdateBootImage. The boolean result
        /// is the manager's.
        /// </summary>
        public bool SetBootImageAsDefault(int id)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.BootImageManager.SetBootImageAsDefault(id);
            });
        }

        /// <summary>
        /// A C# caller that omits isDefault passes false. Whether false clears an existing default
        /// is decided by the manager, not here.
        /// </summary>
        public bool UpdateBootImage(int id, BootImageManagement.BootImageAttributes attributes, bool isDefault = false)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.BootImageManager.UpdateBootImage(id, attributes, isDefault);
            });
        }

        /// <summary>
        /// Calling DeleteBootImages() with no ids forwards an empty array.
        /// </summary>
        public void DeleteBootImages(params int[] ids)
        {
            ExecuteAction(() =>
            {
                netCimServer.BootImageManager.DeleteBootImages(ids);
            });
        }

        #endregion

        #region IDeploymentActionManager Members

        public ListResult<DeploymentActionManagement.DeploymentAction> ListDeploymentActions(
            DeploymentActionManagement.DeploymentActionFilter filter = null,
            IEnumerable<OrderDefinition<DeploymentActionManagement.DeploymentActionPropertyName>> orderDefinitions = null,
            int skip = 0, int take = 1000)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.DeploymentActionManager.ListDeploymentActions(filter, orderDefinitions,
                    skip, take);
            });
        }

        public DeploymentActionManagement.DeploymentAction GetDeploymentAction(int id)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.DeploymentActionManager.GetDeploymentAction(id);
            });
        }

        /// <summary>
        /// Same optional packageID pattern as AddDriverCollection and AddSystemAction.
        /// </summary>
        public int AddDeploymentAction(DeploymentActionManagement.DeploymentActionAttributes attributes,
            string packageID = null)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.DeploymentActionManager.AddDeploymentAction(attributes, packageID);
            });
        }

        public bool UpdateDeploymentAction(int id, DeploymentActionManagement.DeploymentActionAttributes attributes)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.DeploymentActionManager.UpdateDeploymentAction(id, attributes);
            });
        }

        /// <summary>
        /// Deletes one deployment action by id. System actions, by contrast, are deleted through a
        /// params array.
        /// </summary>
        public void DeleteDeploymentAction(int id)
        {
            ExecuteAction(() =>
            {
                netCimServer.DeploymentActionManager.DeleteDeploymentAction(id);
            });
        }
        #endregion

        #region ISystemActionManager Members

        public ListResult<SystemActionManagement.SystemAction> ListSystemActions(
            SystemActionManagement.SystemActionFilter filter = null,
            IEnumerable<OrderDefinition<SystemActionManagement.SystemActionPropertyName>> orderDefinitions = null,
            int skip = 0, int take = 1000)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.SystemActionManager.ListSystemActions(filter, orderDefinitions,
                    skip, take);
            });
        }

        public SystemActionManagement.SystemAction GetSystemAction(int id)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.SystemActionManager.GetSystemAction(id);
            });
        }

        /// <summary>
        /// packageID defaults to null and is forwarded unchanged, matching the other add methods
        /// that take a package.
        /// </summary>
        public int AddSystemAction(SystemActionManagement.SystemActionAttributes attributes, string packageID = null)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.SystemActionManager.AddSystemAction(attributes, packageID);
            });
        }

        public bool UpdateSystemAction(int id, SystemActionManagement.SystemActionAttributes attributes)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.SystemActionManager.UpdateSystemAction(id, attributes);
            });
        }

        /// <summary>
        /// An empty params call forwards an empty array to the system action manager.
        /// </summary>
        public void DeleteSystemActions(params int[] ids)
        {
            ExecuteAction(() =>
            {
                netCimServer.SystemActionManager.DeleteSystemActions(ids);
            });
        }
        #endregion

        #region IServerRuntimeManager Members

        /// <summary>
        /// Returns the server runtime manager's data object with no change.
        /// </summary>
        public ServerRuntimeManagement.RuntimeData GetRuntimeData()
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.ServerRuntimeManager.GetRuntimeData();
            });
        }

        #endregion

        /// <summary>
        /// Receives the server whose managers every method delegates to. Nothing here touches those
        /// managers during construction.
        /// </summary>
        public WcfNetCimServer(INetCimServer netCimServer)
        {
            // Rejecting null here keeps each delegate's netCimServer access from throwing a
            // NullReferenceException. ExecuteFunction would otherwise report that to clients only
            // as "Unexpected error.".
            if (netCimServer == null) throw new ArgumentNullException("netCimServer");
            this.netCimServer = netCimServer;
        }

        /// <summary>
        /// Runs the delegate and returns its value, converting every exception into a
        /// FaultException&lt;WcfFaultMessage&gt;. The catch clauses are ordered from specific to
        /// general, and C# rejects the reverse order.
        /// </summary>
        private static T ExecuteFunction<T>(Func<T> function)
        {
            try
            {
                // On success the value passes through untouched, including null and nullable
                // results.
                return function();
            }
            catch (NetCimException ex)
            {
                // A NetCimException is wrapped directly in the WcfFaultMessage without being
                // rewrapped.
                throw new FaultException<WcfFaultMessage>(new WcfFaultMessage(ex));
            }
            catch (Exception ex)
            {
                // Any other exception is wrapped in a NetCimException with the fixed text
                // "Unexpected error." and the original as inner exception. The fault detail is
                // therefore a WcfFaultMessage in every case. For example, an
                // InvalidOperationException from a manager arrives as a fault built from that new
                // NetCimException. A FaultException thrown inside the delegate is also caught here
                // and wrapped the same way.
                throw new FaultException<WcfFaultMessage>(new WcfFaultMessage(
                    new NetCimException("Unexpected error.", ex)));
            }
        }

        /// <summary>
        /// Converts exceptions exactly as ExecuteFunction does, for delegates with no result.
        /// Keeping the two helpers in step makes void and value-returning operations report errors
        /// in the same form.
        /// </summary>
        private static void ExecuteAction(Action action)
        {
            try
            {
                action();
            }
            catch (NetCimException ex)
            {
                throw new FaultException<WcfFaultMessage>(new WcfFaultMessage(ex));
            }
            catch (Exception ex)
            {
                // Gives the same generic wrapping as in ExecuteFunction, with the original
                // exception kept as inner exception.
                throw new FaultException<WcfFaultMessage>(new WcfFaultMessage(
                    new NetCimException("Unexpected error.", ex)));
            }
        }

        #region IPackageManager Members

        /// <summary>
        /// Returns the string the manager creates. Package methods identify packages by string
        /// packageID, unlike the int ids used elsewhere in this class.
        /// </summary>
        public string CreatePackage()
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.PackageManager.CreatePackage();
            });
        }

        /// <summary>
        /// Forwards the string id unchanged. A null id is not rejected here.
        /// </summary>
        public string GetPackageSourcePath(string packageID)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.PackageManager.GetPackageSourcePath(packageID);
            });
        }

        /// <summary>
        /// Only the call that returns the sequence runs inside the try block. If the manager
        /// returns a lazily evaluated sequence, exceptions raised while it is enumerated occur
        /// after this method has returned and are not converted to faults here.
        /// </summary>
        public IEnumerable<PackageManagement.Package> UpdatePackages(params string[] packageIDs)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.PackageManager.UpdatePackages(packageIDs);
            });
        }

        public ListResult<PackageManagement.Package> ListPackages(PackageManagement.PackageFilter filter = null,
            IEnumerable<OrderDefinition<PackageManagement.PackagePropertyName>> orderDefinitions = null,
            int skip = 0, int take = 1000)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.PackageManager.ListPackages(filter, orderDefinitions, skip, take);
            });
        }

        public PackageManagement.Package GetPackage(string packageID)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.PackageManager.GetPackage(packageID);
            });
        }

        /// <summary>
        /// Takes a packageID and revision pair, the same pair ListAvailableContentServers uses.
        /// </summary>
        public PackageManagement.ResourceSummary GetPackageResourceSummary(string packageID, int revision)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.PackageManager.GetPackageResourceSummary(packageID, revision);
            });
        }

        /// <summary>
        /// Takes no arguments and returns the manager's int unchanged.
        /// </summary>
        public int CleanupPackages()
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.PackageManager.CleanupPackages();
            });
        }
        #endregion

        #region IVirtualOSManager Members

        /// <summary>
        /// VirtualOS types are named without a namespace alias, through the plain using of their
        /// namespace, but the forwarding pattern and the skip 0 and take 1000 defaults are the same
        /// as in the other list methods.
        /// </summary>
        public ListResult<VirtualOS> ListVirtualOperatingSystems(VirtualOSFilter filter = null,
            IEnumerable<OrderDefinition<VirtualOSPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.VirtualOSManager.ListVirtualOperatingSystems(filter, orderDefinitions, skip, take);
            });
        }

        public VirtualOS GetVirtualOS(int id)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.VirtualOSManager.GetVirtualOS(id);
            });
        }

        public int AddVirtualOS(VirtualOSAttributes attributes)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.VirtualOSManager.AddVirtualOS(attributes);
            });
        }

        /// <summary>
        /// versions and overrideVersionFrom default to null and are forwarded unchanged. How a null
        /// versions sequence or a null override is handled is decided by the manager.
        /// </summary>
        public bool UpdateVirtualOS(int id, VirtualOSAttributes attributes, IEnumerable<VirtualOSVersionAttributes> versions = null, int? overrideVersionFrom = null)
        {
            return ExecuteFunction(() =>
            {
                return netCimServer.VirtualOSManager.UpdateVirtualOS(id, attributes, versions, overrideVersionFrom);
            });
        }

        /// <summary>
        /// Deletes a single virtual OS by id and reports failure only as a fault.
        /// </summary>
        public void DeleteVirtualOS(int id)
        {
            ExecuteAction(() =>
            {
                netCimServer.VirtualOSManager.DeleteVirtualOS(id);
            });
        }

        #endregion
    }
}
