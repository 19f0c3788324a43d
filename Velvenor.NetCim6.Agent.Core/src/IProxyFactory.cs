/*
 * Declares a factory that hands out proxies for agent and host runtime management.
 */
using Velvenor.NetCim6.Common.HostRuntimeManagement;

namespace Velvenor.NetCim6.Agent.Core
{
    public interface IProxyFactory
    {
        IAgentRuntimeManager CreateAgentRuntimeManagerProxy();
        IHostRuntimeManagerREST CreateHostRuntimeMangerProxy();
    }
}
