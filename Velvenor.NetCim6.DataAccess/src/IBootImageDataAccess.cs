/*
 * Combines boot image reading and writing into one data access contract.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public interface IBootImageDataAccess : IBootImageReader, IBootImageWriter
    {
    }
}
