/*
 * Restricts a server core when a license count is exceeded. Six manager getters pass straight
 * through to the wrapped core: AccessToAllAgentRuntimeManager, ContentServerManager,
 * DeploymentSequenceManager, HardwareTypeManager, HostGroupManager and HostManager. Every other
 * getter throws NetCimLicensingException carrying the message given to the constructor.
 * NetCimServer builds this wrapper around a full ServerCore when validation fails with
 * LicensedNumberOfHostsExceeded or LicensedNumberOfContentServersExceeded, and passes that text as
 * the message, so a caller that hits a blocked manager sees the reason.
 */
using System;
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

namespace Velvenor.NetCim6.Core
{
    /// <summary>
    /// Implements INetCimServer as well as IServerCore, so it offers the same manager surface as
    /// the public server type.
    /// </summary>
    internal class LimitedServerCore : IServerCore, INetCimServer
    {
        private static readonly ILog Log
            = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Reason text placed in each thrown NetCimLicensingException; it is not checked for null.
        /// </summary>
        private string message;
        /// <summary>
        /// Wrapped core that supplies the pass-through managers. The constructor sets it once and
        /// Dispose clears it, after which the pass-through getters throw NullReferenceException.
        /// </summary>
        private IServerCore serverCore;

        public LimitedServerCore(IServerCore serverCore, string message)
        {
            // Rejecting null here lets the pass-through getters dereference the field without
            // their own check until Dispose clears it.
            if (serverCore == null)
                throw new ArgumentNullException("serverCore");

            this.serverCore = serverCore;
            this.message = message;
        }

        public IAgentRuntimeManager AccessToAllAgentRuntimeManager
        {
            get { return serverCore.AccessToAllAgentRuntimeManager; }
        }

        public IBootImageManager BootImageManager
        {
            // Blocked: reading this throws even though the wrapped core has a boot image manager.
            // The same pattern repeats for every getter that does not return the wrapped core's
            // value.
            get { throw new NetCimLicensingException(message); }
        }

        public IConfigManager ConfigManager
        {
            get { throw new NetCimLicensingException(message); }
        }

        public IContentServerManager ContentServerManager
        {
            get { return serverCore.ContentServerManager; }
        }

        public IDeploymentActionManager DeploymentActionManager
        {
            get { throw new NetCimLicensingException(message); }
        }

        public IDeploymentSequenceManager DeploymentSequenceManager
        {
            get {  return serverCore.DeploymentSequenceManager; }
        }

        public IDriverCollectionManager DriverCollectionManager
        {
            get { throw new NetCimLicensingException(message); }
        }

        public IHardwareTypeManager HardwareTypeManager
        {
            get { return serverCore.HardwareTypeManager; }
        }

        public IHostGroupManager HostGroupManager
        {
            get { return serverCore.HostGroupManager; }
        }

        public IHostJobManager HostJobManager
        {
            get { throw new NetCimLicensingException(message); }
        }

        public IHostManager HostManager
        {
            get { return serverCore.HostManager; }
        }

        public IHostRuntimeManager HostRuntimeManager
        {
            get { throw new NetCimLicensingException(message); }
        }

        public IHostRuntimeManagerREST HostRuntimeManagerREST
        {
            get { throw new NetCimLicensingException(message); }
        }

        public ILicenseManager LicenseManager
        {
            get { throw new NetCimLicensingException(message); }
        }

        public ILogManager LogManager
        {
            get { throw new NetCimLicensingException(message); }
        }

        public IPackageDistributionManager PackageDistributionManager
        {
            get { throw new NetCimLicensingException(message); }
        }

        public IPackageManager PackageManager
        {
            get { throw new NetCimLicensingException(message); }
        }

        public IPermissionManager PermissionManager
        {
            get { throw new NetCimLicensingException(message); }
        }

        public IServerRuntimeManager ServerRuntimeManager
        {
            get { throw new NetCimLicensingException(message); }
        }

        public ISystemActionManager SystemActionManager
        {
            get { throw new NetCimLicensingException(message); }
        }

        public IVirtualOSManager VirtualOSManager
        {
            get { throw new NetCimLicensingException(message); }
        }

        /// <summary>
        /// Has no body, so the wrapped core is neither started nor stopped through this wrapper;
        /// NetCimServer's Start and Stop calls end here.
        /// </summary>
        public void Start()
        {

        }

        public void Stop()
        {

        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only drops the reference to the wrapped core; the wrapped core's own Dispose is not
        /// called from here. With disposing false nothing happens.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (serverCore != null)
                {
                    serverCore = null;
                }
            }
        }
    }
}
