/*
 * Combines config entry reading and writing into one data access contract.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public interface IConfigDataAccess : IConfigReader, IConfigWriter
    {
    }
}
