/*
 * Joins the host group read and write contracts into one interface.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public interface IHostGroupDataAccess : IHostGroupReader, IHostGroupWriter
    {
    }
}
