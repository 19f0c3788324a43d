/*
 * Combines deployment action reading and writing into one contract, which
 * DeploymentActionDataAccess implements.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public interface IDeploymentActionDataAccess : IDeploymentActionReader, IDeploymentActionWriter
    {
    }
}
