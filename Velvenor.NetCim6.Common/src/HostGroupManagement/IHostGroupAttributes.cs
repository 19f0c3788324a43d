/*
 * Read-only views of a host group's settings and of one broadcast address entry with its enabled
 * flag.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Velvenor.NetCim6.Common.HostGroupManagement
{
    public interface IHostGroupAttributes
    {
        string Name { get; }
        string Description { get; }
        bool NativeBootEnabled { get; }
        int BootMenuTimeout { get; }
        HashValue HostPassword { get; }
        IList<int> ContentServerIDs { get; }
        IList<DeploymentSequenceAssignment> DeploymentSequenceAssignments { get; }
    }

    /// <summary>
    /// Pairs one IPAddress with an enabled flag; IHostGroupManager attaches these entries to a
    /// group by hostGroupID.
    /// </summary>
    public interface IHostGroupBroadcastAddressAttributes
    {
        System.Net.IPAddress BroadcastAddress { get; }
        bool Enabled {get; }
    }
}
