using Velvenor.NetCim6.Common.LogManagement;

namespace Velvenor.NetCim6.Core
{
    /// <summary>
    /// Adds Start and Stop for the internal actions to the log manager.
    /// </summary>
    internal interface IInternalLogManager : ILogManager
    {
        /// <summary>
        /// Start the execution of the internal actions.
        /// </summary>
        void Start();

        /// <summary>
        /// Stop the execution of the internal actions.
        /// </summary>
        void Stop();
    }
}
