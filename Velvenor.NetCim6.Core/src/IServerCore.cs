/*
 * Declares what a server core must offer: one getter per manager area, plus Start, Stop and
 * Dispose. NetCimServer keeps a single IServerCore in a field and forwards each of its own manager
 * getters to it. It calls Start once the core is chosen, Stop when the server stops, and Dispose
 * when the server is disposed or its license expires. LimitedServerCore implements it by wrapping
 * another IServerCore, and ServerCore and NotLicensedCore are assigned to the same field, so each
 * of them must provide any member added here.
 */
using System;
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

namespace Velvenor.NetCim6.Core {
    /// <summary>
    /// Disposable because NetCimServer disposes the core it drops when it swaps in a replacement
    /// after license expiry.
    /// </summary>
    internal interface IServerCore : IDisposable {
        IAgentRuntimeManager       AccessToAllAgentRuntimeManager { get; }
        IBootImageManager          BootImageManager               { get; }
        IConfigManager             ConfigManager                  { get; }
        IContentServerManager      ContentServerManager           { get; }
        IDeploymentActionManager   DeploymentActionManager        { get; }
        IDeploymentSequenceManager DeploymentSequenceManager      { get; }
        IDriverCollectionManager   DriverCollectionManager        { get; }
        IHardwareTypeManager       HardwareTypeManager            { get; }
        IHostGroupManager          HostGroupManager               { get; }
        IHostJobManager            HostJobManager                 { get; }
        IHostManager               HostManager                    { get; }
        IHostRuntimeManager        HostRuntimeManager             { get; }
        IHostRuntimeManagerREST    HostRuntimeManagerREST         { get; }
        ILicenseManager            LicenseManager                 { get; }
        ILogManager                LogManager                     { get; }
        IPackageDistributionManager PackageDistributionManager    { get; }
        IPackageManager            PackageManager                 { get; }
        IPermissionManager         PermissionManager              { get; }
        IServerRuntimeManager      ServerRuntimeManager           { get; }
        ISystemActionManager       SystemActionManager            { get; }
        IVirtualOSManager          VirtualOSManager               { get; }

        /// <summary>
        /// NetCimServer calls Start on a replacement core before putting it in its field, so the
        /// new core is already started when getters reach it.
        /// </summary>
        void Start();
        void Stop();
    }
}
