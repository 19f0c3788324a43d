namespace Velvenor.NetCim6.Agent.Core
{
    /// <summary>
    /// Sets a boot sequence that applies once, for the next boot only.
    /// </summary>
    public interface ISetTemporaryBootSequence
    {
        /// <summary>
        /// sets the temporary boot sequence
        /// </summary>
        /// <param name="sequenceName">Name of the boot sequence</param>
        void SetTemporaryBootSequence(string sequenceName);
    }
}
