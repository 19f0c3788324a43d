/*
 * Implements IEmptyEnvironment without adding any properties or behaviour of its own.
 */
using Velvenor.PowerShell.Execution;
namespace Velvenor.NetCim6.OsdHandler.Core
{
    internal class CleanupOSSetupEnvironment : IEmptyEnvironment
    {
    }
}
