/*
 * Builds and holds the server's whole object graph: data access objects from their factories,
 * validators over them, helpers, and the managers that callers reach through the IServerCore
 * properties. Several data access objects are made twice, once bound to the permission data access
 * and once to an open runtime permission reader, and the two kinds feed separate network interface
 * and agent runtime managers and the host job push handler. The constructor builds each object
 * before anything that takes it, then subscribes the content server, package and distribution
 * managers to each other's deletion events. Start clears the cache and starts four components,
 * Stop halts them in reverse, and Dispose drops every manager reference.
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
using Velvenor.NetCim6.Common.Permission;
using Velvenor.NetCim6.Common.PackageManagement;
using Velvenor.NetCim6.Common.ServerRuntimeManagement;
using Velvenor.NetCim6.Common.SystemActionManagement;
using Velvenor.NetCim6.Common.VirtualOSManagement;
using Velvenor.NetCim6.Core.LogManagement;
using Velvenor.NetCim6.Core.NetworkInterfaceManagement;
using Velvenor.NetCim6.Core.PackageManagement;
using Velvenor.NetCim6.Core.VirtualOSManagement;
using Velvenor.NetCim6.DataAccess;
using System;
using System.Reflection;
using Velvenor.NetCim6.Core.DeploymentSequenceManagement;
using Velvenor.NetCim6.Core.HardwareTypeManagement;
using Velvenor.NetCim6.Core.HostManagement;
using Velvenor.NetCim6.Core.Licensing;
using Velvenor.NetCim6.Core.SystemActionManagement;

using Velvenor.NetCim6.Core.ServerRuntimeManagement;

namespace Velvenor.NetCim6.Core
{
    /// <summary>
    /// network core service implementation
    /// </summary>
    internal class ServerCore : IServerCore
    {
        /// <summary>
        /// Logger named after the declaring type, which reflection resolves here, so the name stays
        /// correct if the class is renamed.
        /// </summary>
        readonly static log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Agent runtime manager built over permission-bound host and job access; it is not exposed
        /// by a property and reaches callers only through hostRuntimeManager.
        /// </summary>
        private IAgentRuntimeManager agentRuntimeManager = null;
        /// <summary>
        /// Second agent runtime manager built over data access bound to the open permission reader;
        /// exposed as AccessToAllAgentRuntimeManager.
        /// </summary>
        private IAgentRuntimeManager accessToAllAgentRuntimeManager = null;
        private IBootImageManager bootImageManager = null;
        private IConfigManager configManager = null;
        private IDeploymentActionManager deploymentActionManager = null;
        private IDeploymentSequenceManager deploymentSequenceManager = null;
        private IDriverCollectionManager driverCollectionManager = null;
        private IHardwareTypeManager hardwareTypeManager = null;
        private IHostManager hostManager = null;
        private IHostGroupManager hostGroupManager = null;
        private IHostRuntimeManager hostRuntimeManager = null;
        private IHostRuntimeManagerREST hostRuntimeManagerREST = null;
        private ILicenseManager licenseManager = null;
        private IInternalLogManager logManager = null;
        private IPermissionManager permissionManager = null;
        private IServerRuntimeManager serverRuntimeManager = null;
        private ISystemActionManager systemActionManager = null;
        private IVirtualOSManager vOSManager = null;
        /// <summary>
        /// Created in the constructor, handed to hostJobManager, and started last and stopped first
        /// by Start and Stop.
        /// </summary>
        private IHostJobPushHandler pushHandler = null;

        /// <summary>
        /// These fields use the internal interfaces because the constructor wires their events and
        /// Start/Stop call them; the properties hand them out as the public interface types.
        /// </summary>
        private IInternalContentServerManager contentServerManager = null;
        private IInternalHostJobManager hostJobManager = null;
        private IInternalNetworkInterfaceManager networkInterfaceManager = null;
        /// <summary>
        /// Twin of networkInterfaceManager built from the open-permission data access and
        /// validation, used by accessToAllAgentRuntimeManager.
        /// </summary>
        private IInternalNetworkInterfaceManager accessToAllNetworkInterfaceManager = null;
        private IInternalPackageManager packageManager = null;
        private IInternalPackageDistributionManager packageDistributionManager = null;

        /// <summary>
        /// Constructor to initial network core object.
        /// </summary>
        /// <param name="appConfig"></param>
        /// <param name="licenseInfo"></param>
        public ServerCore(AppConfig appConfig, LicenseInfo licenseInfo)
        {
            // A single permission data access instance is passed into each permission-bound
            // factory below, so all of them share it.
            IPermissionDataAccess permissionDataAccess = PermissionDataAccessFactory.CreatePermissionDataAccess();
            IBootImageDataAccess bootImageDataAccess = BootImageDataAccessFactory.CreateBootImageDataAccess();
            IConfigDataAccess configDataAccess = ConfigDataAccessFactory.CreateConfigDataAccess();
            IContentServerDataAccess contentServerDataAccess = ContentServerDataAccessFactory.CreateContentServerDataAccess();
            IDeploymentActionDataAccess deploymentActionDataAccess = DeploymentActionDataAccessFactory.CreateDeploymentActionDataAccess();
            IDeploymentSequenceDataAccess deploymentSequenceDataAccess = DeploymentSequenceDataAccessFactory.CreateDeploymentSequenceDataAccess(permissionDataAccess);
            IDriverCollectionDataAccess driverCollectionDataAccess = DriverCollectionDataAccessFactory.CreateDriverCollectionDataAccess();
            IHardwareTypeDataAccess hardwareTypeDataAccess = HardwareTypeDataAccessFactory.CreateHardwareTypeDataAccess(permissionDataAccess);
            IHostDataAccess hostDataAccess = HostDataAccessFactory.CreateHostDataAccess(permissionDataAccess);
            IHostGroupDataAccess hostGroupDataAccess = HostGroupDataAccessFactory.CreateHostGroupDataAccess(permissionDataAccess);
            IHostJobDataAccess hostJobDataAccess = HostJobDataAccessFactory.CreateHostJobDataAccess(permissionDataAccess);
            // Host runtime data is only read here; the reader goes to hostRuntimeManager alone.
            IHostRuntimeReader hostRuntimeDataAccess = HostRuntimeDataAccessFactory.CreateHostRuntimeDataAccess();
            ILogDataAccess logDataAccess = LogDataAccessFactory.CreateLogDataAccess();
            INetworkInterfaceDataAccess networkInterfaceDataAccess = NetworkInterfaceDataAccessFactory.CreateNetworkInterfaceDataAccess(permissionDataAccess);
            IPackageDataAccess packageDataAccess = PackageDataAccessFactory.CreatePackageDataAccess();
            IPackageDistributionDataAccess packageDistributionDataAccess = PackageDistributionDataAccessFactory.CreatePackageDistributionDataAccess();
            ISystemActionDataAccess systemActionDataAccess = SystemActionDataAccessFactory.CreateSystemActionDataAccess();
            IVirtualOSDataAccess VOSDataAccess = VirtualOSDataAccessFactory.CreateVirtualOSDataAccess();
            IHostGroupBroadcastAddressDataAccess hostGroupBroadcastAddressDataAccess = HostGroupBroadcastAddressDataAccessFactory.CreateHostGroupBroadcastAddressDataAccess(permissionDataAccess);

            // system data access (no permission)
            IRuntimePermissionReader sysPermissionReader = PermissionDataAccessFactory.CreateOpenRuntimePermissionReader();
            // Same factories as above, but given sysPermissionReader instead of
            // permissionDataAccess; these instances feed only the push handler, the REST runtime
            // manager and the accessToAll managers.
            IHostDataAccess hostDataAccessWoPermission = HostDataAccessFactory.CreateHostDataAccess(sysPermissionReader);
            IHostGroupDataAccess hostGroupDataAccessWoPermission = HostGroupDataAccessFactory.CreateHostGroupDataAccess(sysPermissionReader);
            IHostJobDataAccess hostJobDataAccessWoPermission = HostJobDataAccessFactory.CreateHostJobDataAccess(sysPermissionReader);
            INetworkInterfaceDataAccess networkInterfaceDataAccessWoPermission = NetworkInterfaceDataAccessFactory.CreateNetworkInterfaceDataAccess(sysPermissionReader);
            IHostGroupBroadcastAddressDataAccess hostGroupBroadcastAddressDataAccessWoPermission = HostGroupBroadcastAddressDataAccessFactory.CreateHostGroupBroadcastAddressDataAccess(sysPermissionReader);

            // License validation reads through the open permission reader and is shared by the
            // content server and host validations below.
            ILicenseValidation licenseValidation = new LicenseValidation(licenseInfo,
                sysPermissionReader, contentServerDataAccess);

            IBootImageValidation bootImageValidation = new BootImageValidation(
                bootImageDataAccess);

            IConfigValidation configValidation = new ConfigValidation(
                configDataAccess);

            // Content server validation gets the license validation, so both must be built in this
            // order.
            IContentServerValidation contentServerValidation = new ContentServerValidation(
                contentServerDataAccess, hostGroupDataAccess, licenseValidation);

            IDeploymentActionValidation deploymentActionValidation = new DeploymentActionValidation(
                deploymentActionDataAccess, deploymentSequenceDataAccess);

            // Deployment sequences are validated against virtual OS, deployment action and host
            // group data as well as their own.
            IDeploymentSequenceValidation deploymentSequenceValidation = new DeploymentSequenceValidation(
                deploymentSequenceDataAccess,
                VOSDataAccess,
                deploymentActionDataAccess,
                hostGroupDataAccess);

            IDriverCollectionValidation driverCollectionValidation = new DriverCollectionValidation(
                    driverCollectionDataAccess);

            IHardwareTypeValidation hardwareTypeValidation = new HardwareTypeValidation(
                hardwareTypeDataAccess,
                driverCollectionDataAccess);

            // Host validation draws on five inputs, including the license validation, and is used
            // only by hostManager.
            IHostValidation hostValidation = new HostValidation(
                hostDataAccess,
                hostGroupDataAccess,
                hardwareTypeDataAccess,
                deploymentSequenceDataAccess,
                licenseValidation);

            IHostJobValidation hostJobValidation = new HostJobValidation(
                hostJobDataAccess,
                hostDataAccess,
                deploymentSequenceDataAccess);

            INetworkInterfaceValidation networkInterfaceValidation = new NetworkInterfaceValidation(
                networkInterfaceDataAccess,
                hostDataAccess);

            IPackageValidation packageValidation = new PackageValidation(
                packageDataAccess);

            IPermissionValidation permissionValidation = new PermissionValidation(
                    permissionDataAccess,
                    hostGroupDataAccess);

            ISystemActionValidation systemActionValidation = new SystemActionValidation(
                systemActionDataAccess);

            // A separate validation over the open-permission network interface and host access, so
            // accessToAllNetworkInterfaceManager validates against the same view it writes
            // through.
            INetworkInterfaceValidation networkInterfaceValidationWoPermission = new NetworkInterfaceValidation(
                networkInterfaceDataAccessWoPermission,
                hostDataAccessWoPermission);

            // Stateless helpers created once here and shared by every manager that takes them.
            IActiveDirectoryHelper activeDirectoryHelper = new ActiveDirectoryHelper();
            IResourceReader resourceReader = new ResourceReader();
            IImportHelper importHelper = new ImportHelper();
            INetworkHelper networkHelper = new NetworkHelper();
            // One GlobalConfig over the config data access is shared by the job, package, cleanup,
            // log and runtime managers.
            IGlobalConfig globalConfig = new GlobalConfig(
                configDataAccess);

            // The push handler is built only from open-permission data access plus a new content
            // server proxy factory, and must exist before hostJobManager, which receives it.
            pushHandler = new HostJobPushHandler(
                hostDataAccessWoPermission,
                hostGroupDataAccessWoPermission,
                contentServerDataAccess,
                hostJobDataAccessWoPermission,
                networkInterfaceDataAccessWoPermission,
                new ContentServerProxyFactory(),
                sysPermissionReader,
                hostGroupBroadcastAddressDataAccessWoPermission);

            // Built before packageDistributionManager, but the two only connect through the event
            // subscriptions at the end of the constructor.
            contentServerManager = new ContentServerManager(
                contentServerValidation,
                contentServerDataAccess,
                permissionDataAccess,
                networkHelper);

            hostJobManager = new HostJobManager(
                hostJobValidation,
                hostJobDataAccess,
                hostDataAccess,
                hostGroupDataAccess,
                networkHelper,
                globalConfig,
                pushHandler);

            // Permission-bound network interface manager; passed to agentRuntimeManager, so it
            // must be built first.
            networkInterfaceManager = new NetworkInterfaceManager(
                networkInterfaceValidation,
                networkInterfaceDataAccess,
                hostGroupBroadcastAddressDataAccess,
                hostDataAccess);

            accessToAllNetworkInterfaceManager = new NetworkInterfaceManager(
                networkInterfaceValidationWoPermission,
                networkInterfaceDataAccessWoPermission,
                hostGroupBroadcastAddressDataAccessWoPermission,
                hostDataAccessWoPermission);

            // The cleanup handler and packageManager both receive appConfig.PackageRootPath, so
            // they work under the same package root folder.
            IPackageCleanupHandler packageCleanupHandler = new PackageCleanupHandler(
                packageDataAccess, appConfig.PackageRootPath, globalConfig);

            // packageManager must be built before the boot image, deployment action, driver
            // collection, system action and virtual OS managers, which all take it; moving it
            // later would pass them null.
            packageManager = new PackageManager(
                appConfig.PackageRootPath,
                packageValidation,
                packageDataAccess,
                resourceReader,
                packageCleanupHandler,
                globalConfig);

            // Distribution reads content servers and packages through the open permission reader.
            packageDistributionManager = new PackageDistributionManager(
                packageDistributionDataAccess,
                packageDataAccess,
                contentServerDataAccess,
                sysPermissionReader);

            // bootImageManager is shared by both agent runtime managers and hostRuntimeManager, so
            // it comes before them.
            bootImageManager = new BootImageManager(
                bootImageValidation,
                bootImageDataAccess,
                packageManager);

            // Both agent runtime managers share bootImageManager and logDataAccess and differ only
            // in their host, job and network interface sources.
            accessToAllAgentRuntimeManager = new AgentRuntimeManager(
                hostDataAccessWoPermission,
                hostJobDataAccessWoPermission,
                bootImageManager,
                accessToAllNetworkInterfaceManager,
                logDataAccess);

            agentRuntimeManager = new AgentRuntimeManager(
                hostDataAccess,
                hostJobDataAccess,
                bootImageManager,
                networkInterfaceManager,
                logDataAccess);

            configManager = new ConfigManager(
                configValidation,
                configDataAccess);

            deploymentActionManager = new DeploymentActionManager(
                deploymentActionValidation,
                deploymentActionDataAccess,
                packageManager);

            deploymentSequenceManager = new DeploymentSequenceManager(
                deploymentSequenceValidation,
                deploymentSequenceDataAccess);

            driverCollectionManager = new DriverCollectionManager(
                driverCollectionValidation,
                driverCollectionDataAccess,
                packageManager);

            hardwareTypeManager = new HardwareTypeManager(
                hardwareTypeValidation,
                hardwareTypeDataAccess);

            // Host manager built over permission-bound host, host group and hardware type access;
            // hostRuntimeManager takes it below.
            hostManager = new HostManagement.HostManager(
                hostValidation,
                hostDataAccess,
                hostGroupDataAccess,
                hardwareTypeDataAccess,
                importHelper);

            hostGroupManager = new HostGroupManager(
                hostGroupDataAccess,
                contentServerDataAccess,
                deploymentSequenceDataAccess,
                hostDataAccess,
                hostGroupBroadcastAddressDataAccess);

            // Composes seven managers built above plus the runtime reader and global config; it
            // has to stay after all of them, or it would receive null fields.
            hostRuntimeManager = new HostRuntimeManager(
                hostManager,
                hostGroupManager,
                hostJobManager,
                bootImageManager,
                contentServerManager,
                packageDistributionManager,
                agentRuntimeManager,
                hostRuntimeDataAccess,
                globalConfig);

            // The REST runtime manager takes only open-permission host and job access and none of
            // the managers.
            hostRuntimeManagerREST = new HostRuntimeManagerREST(
                hostDataAccessWoPermission,
                hostJobDataAccessWoPermission);

            licenseManager = new LicenseManager(
                licenseInfo);

            // Log cleanup handler shares logDataAccess and globalConfig with the log manager it is
            // passed into.
            ILogEntryCleanupHandler logEntryCleanupHandler = new LogEntryCleanupHandler(
                logDataAccess, globalConfig);

            logManager = new LogManager(
                logDataAccess,
                hostDataAccess,
                logEntryCleanupHandler,
                globalConfig);

            permissionManager = new PermissionManager(
                permissionValidation,
                permissionDataAccess,
                hostGroupDataAccess,
                activeDirectoryHelper);

            // Gets the raw appConfig and the open permission reader rather than any data access
            // object.
            serverRuntimeManager = new ServerRuntimeManager(appConfig, sysPermissionReader);

            systemActionManager = new SystemActionManager(
                systemActionValidation,
                systemActionDataAccess,
                packageManager);

            vOSManager = new VirtualOSManager(
                VOSDataAccess,
                packageManager);

            // Deletion is a two-step handshake. Deleting a content server raises
            // OnDeleteContentServer, which runs packageDistributionManager.DeleteContentServer;
            // that manager then raises ContentServerAssignmentDeleted, which runs
            // contentServerManager.CompleteDeleteContentServer. Packages follow the same path
            // through OnDeletePackages and PackagesAssignmentsDeleted.
            contentServerManager.OnDeleteContentServer += packageDistributionManager.DeleteContentServer;

            packageManager.OnDeletePackages += packageDistributionManager.DeletePackages;

            // These subscriptions close the loop back to the managers that started the deletion;
            // they are made last, once both sides exist, and Dispose does not remove them.
            packageDistributionManager.PackagesAssignmentsDeleted += packageManager.CompleteDeletePackages;
            packageDistributionManager.ContentServerAssignmentDeleted += contentServerManager.CompleteDeleteContentServer;
        }

        /// <summary>
        /// Returns the agent runtime manager built over open-permission data access.
        /// </summary>
        public IAgentRuntimeManager AccessToAllAgentRuntimeManager
        {
            get { return accessToAllAgentRuntimeManager; }
        }

        /// <summary>
        /// Each getter returns the instance built in the constructor, or null once Dispose(true)
        /// has run.
        /// </summary>
        public IBootImageManager BootImageManager
        {
            get { return bootImageManager; }
        }

        public IConfigManager ConfigManager
        {
            get { return configManager; }
        }

        public IContentServerManager ContentServerManager
        {
            get { return contentServerManager; }
        }

        public IDeploymentActionManager DeploymentActionManager
        {
            get { return deploymentActionManager; }
        }

        public IDeploymentSequenceManager DeploymentSequenceManager
        {
            get { return deploymentSequenceManager; }
        }

        public IDriverCollectionManager DriverCollectionManager
        {
            get { return driverCollectionManager; }
        }

        public IHardwareTypeManager HardwareTypeManager
        {
            get { return hardwareTypeManager; }
        }

        public IHostManager HostManager
        {
            get { return hostManager; }
        }

        public IHostGroupManager HostGroupManager
        {
            get { return hostGroupManager; }
        }

        public IHostJobManager HostJobManager
        {
            get { return hostJobManager; }
        }

        public IHostRuntimeManager HostRuntimeManager
        {
            get { return hostRuntimeManager; }
        }

        public IHostRuntimeManagerREST HostRuntimeManagerREST
        {
            get { return hostRuntimeManagerREST; }
        }

        public ILicenseManager LicenseManager
        {
            get { return licenseManager; }
        }

        /// <summary>
        /// The field is an IInternalLogManager and is handed out here as ILogManager.
        /// </summary>
        public ILogManager LogManager
        {
            get { return logManager; }
        }

        public IPackageManager PackageManager
        {
            get { return packageManager; }
        }

        public IPackageDistributionManager PackageDistributionManager
        {
            get { return packageDistributionManager; }
        }

        public IPermissionManager PermissionManager
        {
            get { return permissionManager; }
        }

        public IServerRuntimeManager ServerRuntimeManager
        {
            get { return serverRuntimeManager; }
        }

        public ISystemActionManager SystemActionManager
        {
            get { return systemActionManager; }
        }

        public IVirtualOSManager VirtualOSManager
        {
            get { return vOSManager; }
        }

        /// <summary>
        /// starts network core service
        /// </summary>
        public void Start()
        {
            // Cache.Instance is cleared first, before any component starts.
            Cache.Instance.Clear();

            // Start order is log, package, distribution, push handler; Stop runs the same four in
            // reverse.
            logManager.Start();

            packageManager.Start();

            packageDistributionManager.Start();

            // The push handler starts last, after the package and distribution managers it sits
            // beside.
            pushHandler.Start();
        }

        /// <summary>
        /// stops network core service
        /// </summary>
        public void Stop()
        {
            // The push handler stops first, the reverse of Start; the cache is not touched on
            // stop.
            pushHandler.Stop();

            packageDistributionManager.Stop();

            packageManager.Stop();

            logManager.Stop();
        }

        /// <summary>
        /// Runs the disposing path, then tells the GC not to finalize this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing true each manager, handler and validator-backed field is set to null;
        /// nothing is disposed or stopped, so callers should call Stop first. With disposing false
        /// nothing changes.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (vOSManager != null)
                {
                    vOSManager = null;
                }

                if (systemActionManager != null)
                {
                    systemActionManager = null;
                }

                if (serverRuntimeManager != null)
                {
                    serverRuntimeManager = null;
                }

                if (permissionManager != null)
                {
                    permissionManager = null;
                }

                if (logManager != null)
                {
                    logManager = null;
                }

                if (licenseManager != null)
                {
                    licenseManager = null;
                }

                if (hostRuntimeManager != null)
                {
                    hostRuntimeManager = null;
                }

                if (hostRuntimeManagerREST != null)
                {
                    hostRuntimeManagerREST = null;
                }

                if (hostGroupManager != null)
                {
                    hostGroupManager = null;
                }

                if (hostManager != null)
                {
                    hostManager = null;
                }

                if (hardwareTypeManager != null)
                {
                    hardwareTypeManager = null;
                }

                if (driverCollectionManager != null)
                {
                    driverCollectionManager = null;
                }

                if (deploymentSequenceManager != null)
                {
                    deploymentSequenceManager = null;
                }

                if (deploymentActionManager != null)
                {
                    deploymentActionManager = null;
                }

                if (configManager != null)
                {
                    configManager = null;
                }

                if (bootImageManager != null)
                {
                    bootImageManager = null;
                }

                // The distribution and package manager references are dropped here, but the event
                // handlers wired in the constructor are not unsubscribed.
                if (packageDistributionManager != null)
                {
                    packageDistributionManager = null;
                }

                if (packageManager != null)
                {
                    packageManager = null;
                }

                if (accessToAllNetworkInterfaceManager != null)
                {
                    accessToAllNetworkInterfaceManager = null;
                }

                if (networkInterfaceManager != null)
                {
                    networkInterfaceManager = null;
                }

                if (hostJobManager != null)
                {
                    hostJobManager = null;
                }

                if (contentServerManager != null)
                {
                    contentServerManager = null;
                }

                if (agentRuntimeManager != null)
                {
                    agentRuntimeManager = null;
                }

                if (accessToAllAgentRuntimeManager != null)
                {
                    accessToAllAgentRuntimeManager = null;
                }

                // The push handler reference is dropped last; Dispose does not stop it.
                if (pushHandler != null)
                {
                    pushHandler = null;
                }
            }
        }
    }
}
