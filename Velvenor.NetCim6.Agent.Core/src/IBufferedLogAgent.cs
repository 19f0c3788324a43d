using System;

namespace Velvenor.NetCim6.Agent.Core
{
    /// <summary>
    /// Defines the redundant log buffering agent functionality.
    /// </summary>
    public interface IBufferedLogAgent
    {
        /// <summary>
        /// Starts the message sender thread.
        /// </summary>
        /// <param name="biosGuid">The Guid of the Client PC.</param>
        void Start(Guid biosGuid);

        /// <summary>
        /// Stops the message sender thread.
        /// </summary>
        /// <param name="secondsToSleepBeforeStop">Specifies the minimum waiting time in seconds before stopping the agent.</param>
        void Stop(Int32 secondsToSleepBeforeStop);
    }
}
