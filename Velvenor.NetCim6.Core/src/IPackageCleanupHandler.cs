namespace Velvenor.NetCim6.Core
{
    /// <summary>
    /// Returns an int, in the same way as the log entry cleanup.
    /// </summary>
    internal interface IPackageCleanupHandler
    {
        /// <summary>
        /// Cleanup the packages table.
        /// </summary>
        int CleanupPackages();
    }
}
