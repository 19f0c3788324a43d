using System.ServiceModel;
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

namespace Velvenor.NetCim6.Common
{
    /// <summary>
    /// The /NetCimServer service: every manager contract in one endpoint.
    /// </summary>
    [ServiceContract]
    public interface IWcfNetCimServer : IBootImageManager, IConfigManager, IContentServerManager, IDeploymentActionManager,
        IDeploymentSequenceManager, IDriverCollectionManager, IHardwareTypeManager, IHostManager, IHostGroupManager,
        IHostJobManager, IHostRuntimeManager, ILicenseManager, ILogManager, IPackageManager, IPackageDistributionManager,
        IPermissionManager, IServerRuntimeManager, ISystemActionManager, IVirtualOSManager
    {
    }

    /// <summary>
    /// The /NetCimServerPublic service for agents.
    /// </summary>
    [ServiceContract]
    public interface IWcfNetCimServerPublic : IAgentRuntimeManager
    {
    }

    /// <summary>
    /// The /NetCimServerREST service.
    /// </summary>
    [ServiceContract]
    public interface IWcfNetCimServerREST : IHostRuntimeManagerREST
    {
    }
}
