namespace Velvenor.NetCim6.OsdHandler.Service
{
    /// <summary>
    /// Interne Windows WPF Laufzeit.
    /// </summary>
    public interface IRuntimeService
    {
        /// <summary>
        /// Beendet die Windows-WPF-Laufzeitumgebung.
        /// </summary>
        /// <param name="exitCode">Exitcode</param>
        void Exit(int exitCode = 0);

        /// <summary>
        /// Startet die Windows-WPF-Laufzeitumgebung.
        /// </summary> 
        void Start();
    }
}
