namespace Velvenor.NetCim6.OsdHandler.Service
{

    /// <summary>
    /// Service zur Steuerung der anzuzeigenden View.
    /// </summary>
    public interface IViewService
    {

        /// <summary>
        /// Zeigt die Ladeanimation an.
        /// </summary>
        void SetLoadingView();

        /// <summary>
        /// Bereitet die Anzeige der Bootmenu-View vor.
        /// </summary>
        /// <param name="hostName">Hostname der anzuzeigen ist.</param>
        void SetBootMenuView(string hostName);

        /// <summary>
        /// Zeigt die Ansicht zur Anzeige der Jobverarbeitung.
        /// </summary>
        void SetJobExecutionView();

        /// <summary>
        /// Zeigt die Ansichte zum Anlegen bzw. Anmelden eines NetCim-Hosts an.
        /// </summary>
        void SetHostRegistrationView();
    }
}
