namespace Velvenor.NetCim6.Core
{
    /// <summary>
    /// Returns an int, for example the number of entries removed.
    /// </summary>
    internal interface ILogEntryCleanupHandler
    {
        /// <summary>
        /// Cleanup the log entry table.
        /// </summary>
        int CleanupLogEntries();
    }
}
