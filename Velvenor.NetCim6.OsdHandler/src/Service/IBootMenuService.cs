using System;
using System.Collections.Generic;
using Velvenor.NetCim6.OsdHandler.Model;

namespace Velvenor.NetCim6.OsdHandler.Service
{

    /// <summary>
    /// Service zur Steuerung des Bootmenüs.
    /// </summary>
    public interface IBootMenuService
    {

        /// <summary>
        /// Ruft einen Wert ab, der angibt, ob der Countdown-Timer des Bootmenüs aktiv ist.
        /// </summary>
        /// <value>True, wenn der Countdown-Timer aktiv ist. False andernfalls.</value>
        bool BootMenuTimerIsRunning { get; }

        /// <summary>
        /// Zeigt das Bootmenü mit den angegebenen BootSequenzen an.
        /// </summary>
        /// <param name="osdSequences">Auflistung der verfügbaren OSD-Sequenzen.</param>
        /// <param name="bootMenuTimeout">Timeout des Bootmenüs in Sekunden. Ein Wert kleiner oder gleich 0 bedeutet, dass das Bootmenü standardmäßig beim Auftreten von Fehlern angezeigt wird.</param>
        /// <param name="hostManagementPasswordHash">Hash des Hostmanagement-Passworts bei verfügbarkeit des Bootmenüs oder leerer String.</param>
        /// <param name="hostName">Name der Host.</param>
        void ShowBootMenu(IEnumerable<OsdSequence> osdSequences, int bootMenuTimeout, string hostManagementPasswordHash, string hostName);

        /// <summary>
        /// Setzt den Status der Verarbeitung zu erledigender Aktionen.
        /// </summary>
        /// <param name="jobState">Zu setzender Status.</param>
        void SetJobState(JobState jobState);

        /// <summary>
        /// Stoppt den Countdown-Timer des Bootmenüs.
        /// </summary>
        void StopBootMenuTimer();

        /// <summary>
        /// Startet die angegebene Boot-Sequenz.
        /// </summary>
        /// <param name="osdSequence">Boot-Sequenz.</param>
        void BootSequence(OsdSequence osdSequence);

        /// <summary>
        /// Startet die angegebene Boot-Sequenz zur Wiederherstellung.
        /// </summary>
        /// <param name="osdSequence">Boot-Sequenz.</param>
        void RecoverSequence(OsdSequence osdSequence);

        /// <summary>
        /// Überschreibt die NetCIM FWStore-Image-Versions-Verknüpfung und beendet damit die Wiederherstellung.
        /// </summary>
        /// <param name="bootAfterRecovery">Gibt an ob nach der Recovery Prozedur direkt gebootet werden soll oder nicht.</param>
        void ConfirmRecovery(bool bootAfterRecovery);

        /// <summary>
        /// Bricht die Recovery ab und startet einen normalen Bootvorgang.
        /// </summary>
        void CancelRecovery();
    }
}
