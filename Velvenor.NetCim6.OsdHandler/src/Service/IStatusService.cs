using Velvenor.NetCim6.OsdHandler.Model;

namespace Velvenor.NetCim6.OsdHandler.Service
{
    /// <summary>
    /// Service zur Steuerung der in der Statusansicht angezeigten Benutzeroberfläche.
    /// </summary>
    public interface IStatusService
    {
        /// <summary>
        /// Legt den Status des aktuellen Bootvorgangs fest.
        /// </summary>
        /// <param name="state">Gewünschter Status.</param>
        /// <param name="message">Zu setzende Meldung.</param>
        /// <param name="resizable">Gibt an, ob die Ansicht in der Größe veränderbar ist.</param>
        /// <param name="showCloseButton">Gibt an, ob die Schaltfläche zum Schließen angezeigt werden soll.</param>
        void SetStatus(HandlerActivityState state, string message, bool resizable = false, bool showCloseButton = false);

        /// <summary>
        /// Legt die anzuzeigenden Werte der Kopfzeile fest.
        /// </summary>
        /// <param name="firmwareType">Firmware-Typ des Hosts.</param>
        /// <param name="hostName">Bezeichnung des Hosts.</param>
        void SetHeader(FirmwareType firmwareType, string hostName);

        /// <summary>
        /// Blendet die Kopfzeile aus.
        /// </summary>
        void HideHeader();

        /// <summary>
        /// Blendet die Statusanzeige aus.
        /// </summary>
        /// <param name="collapseFooter">Gibt an, ob der Footer ausgeblendet werden soll</param>
        void HideStatus(bool collapseFooter = false);
    }
}
