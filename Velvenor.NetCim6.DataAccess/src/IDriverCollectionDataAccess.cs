/*
 * Combines driver collection reading and writing into one data access contract.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public interface IDriverCollectionDataAccess : IDriverCollectionReader, IDriverCollectionWriter
    {
    }
}
