/*
 * Joins the log read and write contracts into one interface.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public interface ILogDataAccess : ILogReader, ILogWriter
    {
    }
}
