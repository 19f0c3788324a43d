/*
 * Declares one lookup of the deployment configuration for a single host ID.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public interface IHostRuntimeReader
    {
        DeploymentConfig GetDeploymentConfig(int hostID);
    }
}
