/*
 * Declares a single query for the latest revision as an int.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public interface IRevisionReader
    {
        int GetLatestRevision();
    }
}
