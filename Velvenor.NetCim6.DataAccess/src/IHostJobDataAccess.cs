/*
 * Joins the host job read and write contracts into one interface.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public interface IHostJobDataAccess : IHostJobReader, IHostJobWriter
    {
    }
}
