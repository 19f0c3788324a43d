using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostRuntimeManagement;
namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Contains logic inside and outside the Setup-OSD-Sequence.
    /// </summary>
    interface IDeploymentJobHelper
    {
        ICollection<PackageReferenceItem> ReadPackageReferenceItems(DeploymentJob deploymentJob);
    }
}
