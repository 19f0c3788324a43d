/*
 * Pairs each ContentServer with a list of package references and keeps a separate list of
 * references not assigned to any server.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common.ContentServerManagement;

namespace Velvenor.NetCim6.Common.HostRuntimeManagement
{
    public class ContentServerPackageMap
    {
        public List<PackageReference> NotAllocatedPackages
        {
            get;
            set;
        }

        public Dictionary<ContentServer, List<PackageReference>> ContentServers
        {
            get;
            set;
        }
    }
}
