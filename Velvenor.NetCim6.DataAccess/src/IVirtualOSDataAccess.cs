/*
 * Joins the virtual OS read and write contracts into one interface.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public interface IVirtualOSDataAccess : IVirtualOSReader, IVirtualOSWriter
    {
    }
}
