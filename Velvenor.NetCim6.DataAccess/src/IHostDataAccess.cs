/*
 * Joins the host read and write contracts into one interface.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public interface IHostDataAccess : IHostReader, IHostWriter
    {
    }
}
