/*
 * Holds four string paths and a script path as settable properties on an IEmptyEnvironment object,
 * with no logic of its own.
 */
using Velvenor.PowerShell.Execution;
namespace Velvenor.NetCim6.OsdHandler.Core
{
    internal class ApplyVirtualOSImageEnvironment : IEmptyEnvironment
    {
        public string NetCimVolumeRootPath { get; set; }

        public string NetCimLogPath { get; set; }

        public string NetCimTempPath { get; set; }

        public string NetCimDirectoryPath { get; set; }

        public string ScriptPath { get; set; }
    }
}
