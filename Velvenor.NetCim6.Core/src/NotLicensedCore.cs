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
    /// The locked core, used when the licence is not valid: it has no managers, and every access
    /// throws a NetCimLicensingException carrying the licence error.
    /// </summary>
    internal class NotLicensedCore : IServerCore
    {
        /// <summary>
        /// The message is carried unchanged into every NetCimLicensingException.
        /// </summary>
        private readonly string message;

        public NotLicensedCore(string message)
        {
            this.message = message;
        }

        /// <summary>
        /// Each getter throws instead of returning null, so any use of a manager fails with the
        /// licence error. Over WCF, WcfFaultMessage rebuilds it on the client as a
        /// NetCimLicensingException with the same message.
        /// </summary>
        public IAgentRuntimeManager AccessToAllAgentRuntimeManager => Refuse<IAgentRuntimeManager>();
        public IBootImageManager BootImageManager => Refuse<IBootImageManager>();
        public IConfigManager ConfigManager => Refuse<IConfigManager>();
        public IContentServerManager ContentServerManager => Refuse<IContentServerManager>();
        public IDeploymentActionManager DeploymentActionManager => Refuse<IDeploymentActionManager>();
        public IDeploymentSequenceManager DeploymentSequenceManager => Refuse<IDeploymentSequenceManager>();
        public IDriverCollectionManager DriverCollectionManager => Refuse<IDriverCollectionManager>();
        public IHardwareTypeManager HardwareTypeManager => Refuse<IHardwareTypeManager>();
        public IHostGroupManager HostGroupManager => Refuse<IHostGroupManager>();
        public IHostJobManager HostJobManager => Refuse<IHostJobManager>();
        public IHostManager HostManager => Refuse<IHostManager>();
        public IHostRuntimeManager HostRuntimeManager => Refuse<IHostRuntimeManager>();
        public IHostRuntimeManagerREST HostRuntimeManagerREST => Refuse<IHostRuntimeManagerREST>();
        public ILicenseManager LicenseManager => Refuse<ILicenseManager>();
        public ILogManager LogManager => Refuse<ILogManager>();
        public IPackageDistributionManager PackageDistributionManager => Refuse<IPackageDistributionManager>();
        public IPackageManager PackageManager => Refuse<IPackageManager>();
        public IPermissionManager PermissionManager => Refuse<IPermissionManager>();
        public IServerRuntimeManager ServerRuntimeManager => Refuse<IServerRuntimeManager>();
        public ISystemActionManager SystemActionManager => Refuse<ISystemActionManager>();
        public IVirtualOSManager VirtualOSManager => Refuse<IVirtualOSManager>();

        /// <summary>
        /// Nothing runs in the background, so there is nothing to start or stop.
        /// </summary>
        public void Start()
        {
        }

        public void Stop()
        {
        }

        /// <summary>
        /// No resources are held, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// T only fits each property's type. The method never returns.
        /// </summary>
        private T Refuse<T>()
        {
            throw new NetCimLicensingException(message);
        }
    }
}
