namespace Velvenor.NetCim6.Agent.Core
{
    /// <summary>
    /// Mounts a data partition
    /// </summary>
    public interface IMountDataPartition
    {
        /// <summary>
        /// Mounts a data partition
        /// </summary>
        /// <param name="filePath">Path to the vhd file</param>
        /// <param name="volumePath">Path to the partition</param>
        /// <param name="driveLetter">Drive letter to utilize for mounting eg. "W"</param>
        void MountDataPartition(string filePath, string volumePath, string driveLetter);
    }
}
