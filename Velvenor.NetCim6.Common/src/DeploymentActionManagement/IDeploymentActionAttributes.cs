/*
 * Read-only deployment action settings: name, description, a reboot flag and a PowerShell code
 * block as text.
 */
namespace Velvenor.NetCim6.Common.DeploymentActionManagement
{
    public interface IDeploymentActionAttributes
    {
        string Name { get; }
        string Description { get; }
        bool RebootAfterExecution { get; }
        string PowerShellCodeBlock { get; }
    }
}
