/*
 * Joins the host group broadcast address read and write contracts.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public interface IHostGroupBroadcastAddressDataAccess : IHostGroupBroadcastAddressReader, IHostGroupBroadcastAddressWriter
    {
    }
}
