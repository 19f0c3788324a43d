using Velvenor.NetCim6.Common.HostRuntimeManagement;
using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// One file of a package revision that a download client fetches.
    /// </summary>
    public class PackageResource
    {
        public PackageResource(PackageReference packageReference, ResourceInfo resourceInfo)
        {
            PackageReference = packageReference;
            ResourceInfo = resourceInfo;
        }

        public PackageReference PackageReference { get; private set; }

        public ResourceInfo ResourceInfo { get; private set; }
    }
}
