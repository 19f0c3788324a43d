namespace Velvenor.NetCim6.Core
{
    /// <summary>
    /// Also wakes hosts, through the inherited WakeUpHosts.
    /// </summary>
    internal interface IHostJobPushHandler : IWakeOnLanExecutor
    {
        /// <summary>
        /// Start the scheduled host jobs
        /// </summary>
        void Start();

        /// <summary>
        /// Stop the scheduled host jobs
        /// </summary>
        void Stop();
    }
}
