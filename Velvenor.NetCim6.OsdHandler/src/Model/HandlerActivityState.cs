namespace Velvenor.NetCim6.OsdHandler.Model
{
    /// <summary>
    /// Mögliche Zustände einer OSD-Boot-Sequenz.
    /// </summary>
    public enum HandlerActivityState
    {
        /// <summary>
        /// Boot-Sequenz wird nicht verarbeitet.
        /// </summary>
        None,

        /// <summary>
        /// Boot-Sequenz wird zur Zeit verarbeitet.
        /// </summary>
        InProgress,

        /// <summary>
        /// Boot-Sequenz wurde erfolgreich verarbeitet.
        /// </summary>
        CompletedSuccess,

        /// <summary>
        /// Bei der Verarbeitung der Boot-Sequenz ist ein Fehler aufgetreten.
        /// </summary>
        CompletedError
    }
}
