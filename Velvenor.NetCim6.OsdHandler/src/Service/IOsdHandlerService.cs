using System;
using System.Threading.Tasks;
using Velvenor.NetCim6.OsdHandler.Configuration;
using Velvenor.NetCim6.OsdHandler.Core;
using Velvenor.NetCim6.OsdHandler.Model;

namespace Velvenor.NetCim6.OsdHandler.Service
{
    /// <summary>
    /// Allgemeine Funktionalität des OSD-Handlers
    /// </summary>
    public interface IOsdHandlerService
    {
        /// <summary>
        /// Tritt ein, wenn die Auflistung der verfügbaren BootSequenzen ermittelt wurde.
        /// </summary>
        event EventHandler<HandlerActivitiesLoadedEventArgs> HandlerActivitiesLoaded;

        /// <summary>
        /// Tritt ein, wenn sich Aktivität einer BootSequenz verändert hat (Wartend, wird ausgeführt, bzw. abgeschlossen).
        /// </summary>
        event EventHandler<HandlerActivityStateChangedEventArgs> HandlerActivityStateChanged;

        /// <summary>
        /// Tritt ein, wenn sich der Fortschritt einer BootSequenz verändert hat.
        /// </summary>
        event EventHandler<HandlerActivityProgressChangedEventArgs> HandlerActivityProgressChanged;

        /// <summary>
        /// Tritt ein, wenn die Verarbeitung der BootSequenzen abgeschlossen wurde.
        /// </summary>
        event EventHandler<HandlerRunCompletedEventArgs> HandlerRunCompleted;

        /// <summary>
        /// Tritt ein, wenn sich der Status des OSD-Handlers verändert hat.
        /// </summary>
        event EventHandler<HandlerStateEventArgs> HandlerStateChanged;

        /// <summary>
        /// Tritt ein, wenn das Bootmenü angezeigt wird.
        /// </summary>
        event EventHandler<HandlerShowBootMenuEventArgs> HandlerShowBootMenu;

        /// <summary>
        /// Tritt ein, wenn sich der Status der Auftragsverarbeitung verändert hat.
        /// </summary>
        event EventHandler<HandlerJobStateChangedEventArgs> HandlerJobStateChanged;

        /// <summary>
        /// Tritt ein, wenn zur Registrierung eines NetCim-Servers aufgefordert wird.
        /// </summary>
        event EventHandler<HandlerRegisterHostEventArgs> HandlerShowHostRegistrationDialog;

        /// <summary>
        /// Tritt ein, wenn sich der Statustext geändert hat.
        /// </summary>
        event EventHandler<HandlerStatusInfoEventArgs> HandlerStatusInfoChanged;

        /// <summary>
        /// Startet asynchron die Ermittlung der zur Ausführung stehenden Aktivitäten und führt diese aus.
        /// </summary>
        /// <returns>Task für die operative Durchführung der Aktivitäten.</returns>
        Task ExecuteAsync();

        /// <summary>
        /// Setzt die übergebene OSD-Sequence als aktuelle Boot-Sequenz
        /// </summary>
        /// <param name="sequenceID">ID der OSD-Sequence.</param>
        void SetBootSequence(int sequenceID);

        /// <summary>
        /// Prüft die vom Server gelieferten Informationen und dient dazu das Gerät wieder für den vom Kunden gewünschten Zustand herzurichten
        /// </summary>
        /// <param name="sequenceID">Die OSD-Sequenz die wieder hergestellt werden soll.</param>
        /// <returns>Gibt an ob die Recovery gestartet wird.</returns>
        bool RecoverSequence(int sequenceID);

        /// <summary>
        /// Beendet den OSD-Handler und startet ggf. die Ausführung der Boot-Sequenzen bzw. führt die ausgewählten am Host Aktionen durch.
        /// </summary>
        /// <param name="startDeployment">Gibt an, dass die Ausführung der Boot-Sequenzen beginnen soll.</param>
        void HostRegistrationClosed(bool startDeployment);

        /// <summary>
        /// Initialisiert den OSD-Handler
        /// </summary>
        /// <param name="config">Konfigurationsdaten für den OSD-Handler.</param>
        /// <param name="context">Ausführungskontext des OSD-Handlers.</param>
        void Init(OsdHandlerSection config, ExecContext context);

        /// <summary>
        /// Gibt die Zeit zurück, zu der die angegebene OSD-Sequenz wiederhergestellt werden muss.
        /// </summary>
        /// <param name="sequence">OSD Sequenz.</param>
        DateTime? GetSequenceRecoveryTime(OsdSequence sequence);
    }
}
