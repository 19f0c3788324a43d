/*
 * Wakes up the hosts given by a collection of ids.
 */
using System.Collections.Generic;

namespace Velvenor.NetCim6.Core
{
    internal interface IWakeOnLanExecutor
    {
        void WakeUpHosts(IEnumerable<int> ids);
    }
}
