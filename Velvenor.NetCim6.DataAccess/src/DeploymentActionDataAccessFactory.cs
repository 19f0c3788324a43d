/*
 * Hands out a new deployment action data access behind its public interface.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public class DeploymentActionDataAccessFactory
    {
        public static IDeploymentActionDataAccess CreateDeploymentActionDataAccess()
        {
            return new DeploymentActionDataAccess();
        }
    }
}
