/*
 * Implements IEmptyEnvironment while carrying no settings of its own.
 */
using log4net;
using Velvenor.PowerShell.Execution;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    internal class GetSMBiosGuidEnvironment : IEmptyEnvironment
    {
        // No properties
    }
}
