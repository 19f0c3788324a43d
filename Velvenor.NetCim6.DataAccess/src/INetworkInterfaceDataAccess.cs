/*
 * Joins the network interface read and write contracts into one interface.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public interface INetworkInterfaceDataAccess : INetworkInterfaceReader, INetworkInterfaceWriter
    {
    }
}
