/*
 * Gathers the management service contracts behind one object, with one get-only property per
 * manager, so client code can reach any of them from a single INetCimServer reference. The
 * interface itself has no ServiceContract attribute, so it is not a WCF endpoint.
 * IAgentRuntimeManager and IHostRuntimeManagerREST have no property here.
 */
using System.ServiceModel;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.Common.HostGroupManagement;
using Velvenor.NetCim6.Common.DeploymentActionManagement;
using Velvenor.NetCim6.Common.DeploymentSequenceManagement;
using Velvenor.NetCim6.Common.PackageManagement;
using Velvenor.NetCim6.Common.LogManagement;
using Velvenor.NetCim6.Common.Permission;
using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.Common.HostRuntimeManagement;
using Velvenor.NetCim6.Common.SystemActionManagement;
using Velvenor.NetCim6.Common.ConfigManagement;
using Velvenor.NetCim6.Common.Licensing;
using Velvenor.NetCim6.Common.DriverCollectionManagement;
using Velvenor.NetCim6.Common.ContentServerManagement;
using Velvenor.NetCim6.Common.HardwareTypeManagement;
using Velvenor.NetCim6.Common.VirtualOSManagement;
using Velvenor.NetCim6.Common.ServerRuntimeManagement;
using Velvenor.NetCim6.Common.BootImageManagement;

namespace Velvenor.NetCim6.Common
{
    /// <summary>
    /// Get-only properties fix no lifetime: an implementation may return the same instance on every
    /// access or a new one each time.
    /// </summary>
    public interface INetCimServer
    {
        #region Management
        BootImageManagement.IBootImageManager BootImageManager { get; }
        ConfigManagement.IConfigManager ConfigManager { get; }
        ContentServerManagement.IContentServerManager ContentServerManager { get; }
        DeploymentActionManagement.IDeploymentActionManager DeploymentActionManager { get; }
        DeploymentSequenceManagement.IDeploymentSequenceManager DeploymentSequenceManager { get; }
        DriverCollectionManagement.IDriverCollectionManager DriverCollectionManager { get; }
        HardwareTypeManagement.IHardwareTypeManager HardwareTypeManager { get; }
        HostManagement.IHostManager HostManager { get; }
        HostGroupManagement.IHostGroupManager HostGroupManager { get; }
        HostJobManagement.IHostJobManager HostJobManager { get; }
        HostRuntimeManagement.IHostRuntimeManager HostRuntimeManager { get; }
        Licensing.ILicenseManager LicenseManager { get; }
        LogManagement.ILogManager LogManager { get; }
        PackageManagement.IPackageManager PackageManager { get; }
        /// <summary>
        /// Package management contributes two contracts here, IPackageManager and
        /// IPackageDistributionManager.
        /// </summary>
        PackageManagement.IPackageDistributionManager PackageDistributionManager { get; }
        Permission.IPermissionManager PermissionManager { get; }
        ServerRuntimeManagement.IServerRuntimeManager ServerRuntimeManager { get; }
        SystemActionManagement.ISystemActionManager SystemActionManager { get; }
        VirtualOSManagement.IVirtualOSManager VirtualOSManager { get; }
        #endregion
    }
}
