using System.Windows;

namespace Velvenor.NetCim6.OsdHandler.Service
{
    /// <summary>
    /// Service zum Anzeigen von Meldungen
    /// </summary>
    public interface IMessageService
    {
        /// <summary>
        /// Zeigt die angegebene Meldung der angegebenen Beschriftung an.
        /// </summary>
        /// <param name="caption">Beschriftung der Meldungsbox.</param>
        /// <param name="message">Darzustellende Meldung</param>
        /// <param name="icon">Art des Meldungssymbols.</param>
        /// <param name="button">Art der Schaltfläche.</param>
        /// <param name="defaultResult">Standard-Antwort des Benutzers.</param>
        /// <returns>Ergebnis der Antwort des Benutzers (OK/Nein, bzw. Ja/Nein).</returns>
        MessageBoxResult ShowMessage(string caption, string message, MessageBoxImage icon, MessageBoxButton button, MessageBoxResult defaultResult);
    }
}
