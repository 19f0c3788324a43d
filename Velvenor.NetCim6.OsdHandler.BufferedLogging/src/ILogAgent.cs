/*
 * Declares the contract for an agent that registers named log sources and runs a start/stop
 * transfer cycle.
 */
using System;


namespace Velvenor.NetCim6.OsdHandler.BufferedLogging
{
    public interface ILogAgent
    {
        void AddLogSource(String name, ILogSource logSource);

        void RemoveLogSource(String name, int forceRemoveAfterSeconds = 0);

        void Start(Guid smBiosGuid);

        void Stop(int secondsToSleepBeforeStop);
    }
}
