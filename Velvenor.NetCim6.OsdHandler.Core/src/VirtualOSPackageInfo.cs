using System.Collections.Generic;
using Velvenor.NetCim6.Common.HostRuntimeManagement;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Package reference that also lists the versions of a virtual OS package.
    /// </summary>
    public class VirtualOSPackageInfo : PackageInfo
    {
        public List<VirtualOSVersionItem> VirtualOSVersionItems { get; set; }
    }
}
