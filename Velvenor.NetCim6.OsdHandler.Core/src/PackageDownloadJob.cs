using System.Collections.Generic;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    [System.Serializable]
    public class PackageDownloadJob
    {
        public string PackageID { get; set; }

        public int PackageRevision { get; set; }

        public bool IsVirtualOSPackage { get; set; }

        public PackageAction Action { get; set; }

        public List<VirtualOSPackageVersion> VirtualOSPackageVersions { get; set; }
    }
}
