namespace Velvenor.NetCim6.OsdHandler.Model
{
    /// <summary>
    /// Mögliche Zustände der Jobverarbeitung.
    /// </summary>
    public enum JobState
    {
        /// <summary>
        /// Auf Aufträge wird geprüft.
        /// </summary>
        JobCheck,
        /// <summary>
        /// Keine Aufträge zur Ausführung vorhanden.
        /// </summary>
        NoJob,

        /// <summary>
        /// Zur Ausführung stehender Auftrag ist die automatische Wiederherstellung (Disk-Recovery).
        /// </summary>
        AutoRecovery
    }
}
