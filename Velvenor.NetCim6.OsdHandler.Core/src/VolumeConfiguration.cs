namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Volume roots and directories returned by the volume configuration step. The NetCim root
    /// directory has both a path and a real path.
    /// </summary>
    public class VolumeConfiguration
    {
        public string BootVolumeRootPath { get; set; }

        public string NetCimVolumeRootPath { get; set; }

        /// <summary>
        /// Gets or sets the root directory path of netCim
        /// </summary>
        public string NetCimRootDirectoryPath { get; set; }

        /// <summary>
        /// Gets or sets the real path of the root directory of netCim 
        /// </summary>
        public string NetCimRootDirectoryRealPath { get; set; }
    }
}
