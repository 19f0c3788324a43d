/*
 * Pairs one package reference with the ResourceState found for it. Both values are fixed by the
 * constructor, and the type is Serializable like PackageAnalyseResult, which lists it.
 */
using System;
using Velvenor.NetCim6.Common.HostRuntimeManagement;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    [Serializable]
    public class PackageReferenceState
    {
        public PackageReferenceState(PackageReference packageReference, ResourceState state)
        {
            PackageReference = packageReference;
            State = state;
        }

        public PackageReference PackageReference { get; private set; }

        public ResourceState State { get; private set; }
    }
}
