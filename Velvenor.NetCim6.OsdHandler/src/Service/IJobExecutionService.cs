using System;
using System.Collections.Generic;
using Velvenor.NetCim6.OsdHandler.Model;

namespace Velvenor.NetCim6.OsdHandler.Service
{
    /// <summary>
    /// Service zur Anzeige der Verarbeitung der zu erledigenden Aktivitäten eines Jobs.
    /// </summary>
    public interface IJobExecutionService
    {

        /// <summary>
        /// Zeigt die allgemeine Ansicht an.
        /// </summary>
        /// <param name="jobName">Name des Auftrags.</param>
        /// <param name="activities">Auflistung der zu erledigenden Aktivitäten.</param>
        void ShowJobExecution(string jobName, IEnumerable<HandlerActivity> activities);

        /// <summary>
        /// Legt den Status einer OSD-Boot-Sequenz fest.
        /// </summary>
        /// <param name="id">ID der Aktivität.</param>
        /// <param name="state">Zu setzender Status.</param>
        void SetActivityState(Guid id, HandlerActivityState state);

        /// <summary>
        /// Legt den Fortschritt einer OSD-Boot-Sequenz fest.
        /// </summary>
        /// <param name="id">ID der Aktivität.</param>
        /// <param name="progressMaxValue">Größter Wert des Fortschritts.</param>
        /// <param name="progressCurrentValue">Aktueller Wert des Fortschritts.</param>
        /// <param name="extendedValues">Zeichenketten-Tabelle mit erweiterten Werten für den Fortschritt. Kann <c>NULL</c> sein.</param>
        void SetActivityProgress(Guid id, int progressMaxValue, int progressCurrentValue, System.Collections.Generic.IDictionary<string, string> extendedValues);
    }
}
