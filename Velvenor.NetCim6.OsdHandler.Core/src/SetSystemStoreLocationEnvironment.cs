using Velvenor.PowerShell.Execution;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Settings handed to the script that sets the system store location; it carries no other
    /// state.
    /// </summary>
    public class SetSystemStoreLocationEnvironment : IEmptyEnvironment
    {
        public FirmwareType FirmwareType { get; set; }

        public string BootVolumeRootPath { get; set; }

        public string ScriptPath { get; set; }
    }
}
