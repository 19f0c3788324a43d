/*
 * Adds to the host job manager an event for added jobs and state set and get by id; the getter
 * returns a nullable state.
 */
using Velvenor.NetCim6.Common.HostJobManagement;

namespace Velvenor.NetCim6.Core
{
    internal interface IInternalHostJobManager : IHostJobManager
    {
        event HostJobAddedHandler HostJobAdded;

        void UpdateHostJobState(int id, HostJobState hostJobState);

        HostJobState? GetHostJobState(int id);
    }
}
