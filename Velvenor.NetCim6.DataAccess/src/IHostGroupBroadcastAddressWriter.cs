using Velvenor.NetCim6.Common.HostGroupManagement;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Write contract for the broadcast addresses of host groups.
    /// </summary>
    public interface IHostGroupBroadcastAddressWriter
    {
        int AddHostGroupBroadcastAddress(IHostGroupBroadcastAddressAttributes attributes, int hostGroupID);
        void DeleteHostGroupBroadcastAddress(int id);
        void ConsolidateHostGroupBroadcastAddresses(int hostGroupID);
        void SetHostGroupBroadcastAddressEnabledState(int id, bool enabled);
    }
}
