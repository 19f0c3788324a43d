/*
 * Acts as the public server. On Start it reads the application settings, checks the database
 * revision, validates the license and picks the core that every manager getter forwards to. A
 * valid license gives a full ServerCore, a host or content server count overflow gives a
 * LimitedServerCore around a full ServerCore, and any other licensing failure gives a
 * NotLicensedCore. A LicenseMonitor raises LicenseExpired, which replaces the active core with a
 * started NotLicensedCore and disposes the old one.
 */
using System;
using System.Configuration;
using System.Reflection;
using log4net;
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
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core {
    public class NetCimServer : INetCimServer, IDisposable {
        /// <summary>
        /// Revision value handed to DatabaseRevisionHandler.CheckDatabaseRevision at the start of
        /// Start, before any license work.
        /// </summary>
        private const int ExpectedRevision = 29;
        private static readonly ILog Log
            = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private ILicenseMonitor licenseMonitor;
        /// <summary>
        /// Active core behind every manager getter. It is null until Start picks one, so a getter
        /// read before Start or after Dispose throws NullReferenceException. OnLicenseExpired
        /// replaces it at runtime.
        /// </summary>
        private IServerCore     serverCore;

        public NetCimServer() {}

        public IBootImageManager BootImageManager {
            get { return serverCore.BootImageManager; }
        }

        public IConfigManager ConfigManager {
            get { return serverCore.ConfigManager; }
        }

        public IContentServerManager ContentServerManager {
            get { return serverCore.ContentServerManager; }
        }

        public IDeploymentActionManager DeploymentActionManager {
            get { return serverCore.DeploymentActionManager; }
        }

        public IDeploymentSequenceManager DeploymentSequenceManager {
            get { return serverCore.DeploymentSequenceManager; }
        }

        public IDriverCollectionManager DriverCollectionManager {
            get { return serverCore.DriverCollectionManager; }
        }

        public IHardwareTypeManager HardwareTypeManager {
            get { return serverCore.HardwareTypeManager; }
        }

        public IHostManager HostManager {
            get { return serverCore.HostManager; }
        }

        public IHostGroupManager HostGroupManager {
            get { return serverCore.HostGroupManager; }
        }

        public IHostJobManager HostJobManager {
            get { return serverCore.HostJobManager; }
        }

        public IHostRuntimeManager HostRuntimeManager {
            get { return serverCore.HostRuntimeManager; }
        }

        public ILicenseManager LicenseManager {
            get { return serverCore.LicenseManager; }
        }

        public ILogManager LogManager {
            get { return serverCore.LogManager; }
        }

        public IPackageManager PackageManager {
            get { return serverCore.PackageManager; }
        }

        public IPackageDistributionManager PackageDistributionManager {
            get { return serverCore.PackageDistributionManager; }
        }

        public IPermissionManager PermissionManager {
            get { return serverCore.PermissionManager; }
        }

        public IServerRuntimeManager ServerRuntimeManager {
            get { return serverCore.ServerRuntimeManager; }
        }

        public ISystemActionManager SystemActionManager {
            get { return serverCore.SystemActionManager; }
        }

        public IVirtualOSManager VirtualOSManager {
            get { return serverCore.VirtualOSManager; }
        }

        public IAgentRuntimeManager AccessToAllAgentRuntimeManager {
            get { return serverCore.AccessToAllAgentRuntimeManager; }
        }

        public IHostRuntimeManagerREST HostRuntimeManagerREST {
            get { return serverCore.HostRuntimeManagerREST; }
        }

        public void Start() {
            try {
                Log.Debug("Start");

                // Read first because both the license reader and ServerCore are built from these
                // settings.
                var appConfig = ReadAppConfig();

                // check database revision
                var databaseRevisionHandler = new DatabaseRevisionHandler();

                // Runs before the license is read, so an exception from it ends Start through the
                // outer catch with no core or monitor created.
                databaseRevisionHandler.CheckDatabaseRevision(ExpectedRevision);

                ILicenseInfoReader licenseInfoReader = new AppConfigLicenseInfoReader(appConfig);

                Velvenor.NetCim6.Common.Licensing.LicenseInfo li
                    = licenseInfoReader.ReadLicense();

                ILicenseValidation licenseValidation = new LicenseValidation(li, 
                    PermissionDataAccessFactory.CreateOpenRuntimePermissionReader(), 
                    ContentServerDataAccessFactory.CreateContentServerDataAccess());

                // Only NetCimLicensingException is handled here; any other exception from Validate
                // goes to the outer catch and aborts Start.
                try
                {
                    licenseValidation.Validate();
                }
                catch(NetCimLicensingException e)
                {
                    // The choice rests on exact, case-sensitive message text:
                    // LicensedNumberOfHostsExceeded keeps a full ServerCore behind the restricting
                    // wrapper, while any other text leaves only a NotLicensedCore.
                    if (e.Message.Equals("LicensedNumberOfHostsExceeded") ||
                        e.Message.Equals("LicensedNumberOfContentServersExceeded"))
                        serverCore = new LimitedServerCore(new ServerCore(appConfig, li), e.Message);
                    else
                        serverCore = new NotLicensedCore(e.Message);
                }

                // The monitor is created and started on every path, including the restricted and
                // unlicensed ones, and it reads the same license info.
                licenseMonitor = new LicenseMonitor(li);
                licenseMonitor.LicenseExpired += OnLicenseExpired;
                licenseMonitor.Start();

                // Still null only when Validate returned without throwing, which is the fully
                // licensed case.
                if (serverCore == null)
                {
                    serverCore = new ServerCore(appConfig, li);
                }

                serverCore.Start();

                Log.Debug("Started");
            }
            catch (Exception e) {
                Log.Error("Start failed", e);

                // Stop halts whatever had already been started, then the original exception is
                // rethrown unchanged to the caller.
                Stop();

                throw;
            }
        }

        /// <summary>
        /// The null checks let the failure path in Start call this before either field has been
        /// set. The core is stopped before the license monitor.
        /// </summary>
        public void Stop() {
            if (serverCore != null)
                serverCore.Stop();
            
            if (licenseMonitor != null)
                licenseMonitor.Stop();
        }

        public void Dispose() {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes and clears both the core and the monitor; Stop is not called from here.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                if (serverCore != null) {
                    serverCore.Dispose();

                    serverCore = null;
                }

                if (licenseMonitor != null) {
                    licenseMonitor.Dispose();

                    licenseMonitor = null;
                }
            }
        }

        /// <summary>
        /// Builds AppConfig from the appSettings keys NetCimVersion, LicenseKey and PackageRootPath
        /// and from the NetCimEntities connection string. A missing appSettings key yields null,
        /// while a missing connection string entry makes the ConnectionString read throw. Any
        /// exception is logged and rethrown.
        /// </summary>
        private static AppConfig ReadAppConfig() {
            try {
                var netCimVersion                  = ConfigurationManager.AppSettings["NetCimVersion"];
                var licenseKey                     = ConfigurationManager.AppSettings["LicenseKey"];
                var packageRootPath                = ConfigurationManager.AppSettings["PackageRootPath"];
                var netCimEntitiesConnectionString = ConfigurationManager.ConnectionStrings["NetCimEntities"]
                                                                         .ConnectionString;

                return new AppConfig {
                    NetCimVersion                  = netCimVersion,
                    LicenseKey                     = licenseKey,
                    PackageRootPath                = packageRootPath,
                    NetCimEntitiesConnectionString = netCimEntitiesConnectionString
                };
            }
            catch (Exception e) {
                Log.Error("Read AppConfig failed", e);

                throw;
            }
        }

        /// <summary>
        /// Builds and starts the replacement before assigning it, so getters see it only after it
        /// has started. The old core is disposed after the swap, without a Stop call.
        /// </summary>
        private void OnLicenseExpired(object sender, EventArgs e) {
            Log.Debug("Handle LicenseExpired event");

            var disposeTarget = serverCore;
            var newServerCore = new NotLicensedCore("LicenseExpired");
            
            newServerCore.Start();
            serverCore = newServerCore;
            
            disposeTarget.Dispose();
        }
    }
}
