/*
 * Exposes a read-only Name; DeploymentAction implements it through its inherited Name, and Option
 * through its own.
 */
namespace Velvenor.NetCim6.Common
{
    public interface INamingContainer
    {  
        string Name { get; }
    }
}
