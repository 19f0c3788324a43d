/*
 * Combines deployment sequence reading and writing into one data access contract.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public interface IDeploymentSequenceDataAccess : IDeploymentSequenceReader, IDeploymentSequenceWriter
    {
    }
}
