using System;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    [Serializable]
    public class VirtualOSPackageVersion
    {
        public int Version { get; set; }

        public DateTime ModificationTime { get; set; }

        public bool ModificationTimeChanged { get; set; }

        public bool IsTargetVersionNew { get; set; }

        public bool IsTargetVersionCurrent { get; set; }

        public PackageAction Action { get; set; }
    }
}
