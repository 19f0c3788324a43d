/*
 * Bundles a volume root path, log and temp paths, and a script path as settable strings on an
 * IEmptyEnvironment object.
 */
using Velvenor.PowerShell.Execution;
namespace Velvenor.NetCim6.OsdHandler.Core
{
    internal class CreateVirtualOSImageEnvironment : IEmptyEnvironment
    {
        public string VirtualOSOSVolumeRootPath { get; set; }

        public string NetCimLogPath { get; set; }

        public string NetCimTempPath { get; set; }

        public string ScriptPath { get; set; }
    }
}
