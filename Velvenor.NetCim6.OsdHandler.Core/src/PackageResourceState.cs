/*
 * Records the ResourceState found for one resource of a package, along with its ResourceInfo and
 * the package reference it belongs to. All three are set only by the constructor, and the type is
 * Serializable like PackageAnalyseResult, which holds a list of these.
 */
using System;
using Velvenor.NetCim6.Common.HostRuntimeManagement;
using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    [Serializable]
    public class PackageResourceState
    {
        public PackageResourceState(PackageReference packageReference, ResourceInfo resourceInfo, ResourceState state)
        {
            PackageReference = packageReference;
            ResourceInfo = resourceInfo;
            State = state;
        }

        public PackageReference PackageReference { get; private set; }

        public ResourceInfo ResourceInfo { get; private set; }

        public ResourceState State { get; private set; }
    }
}
