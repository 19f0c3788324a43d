/*
 * Combines content server reading and writing into one data access contract.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public interface IContentServerDataAccess : IContentServerReader, IContentServerWriter
    {
    }
}
