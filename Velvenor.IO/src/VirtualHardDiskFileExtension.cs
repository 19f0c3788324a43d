namespace Velvenor.IO
{
    /// <summary>
    /// Extensions compared case-insensitively to choose the disk format and to check that paths
    /// match.
    /// </summary>
    public class VirtualHardDiskFileExtension
    {
        /// <summary>
        /// Virtual Hard Disk V1
        /// </summary>
        public const string VhdFileExtension = ".vhd";

        /// <summary>
        /// Virtual Hard Disk V2
        /// </summary>
        public const string VhdxFileExtension = ".vhdx";
    }
}
