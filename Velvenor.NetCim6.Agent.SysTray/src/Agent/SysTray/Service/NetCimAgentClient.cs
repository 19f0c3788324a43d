/*
 * Wraps the local agent proxy behind an interface, so the view model can fetch the NetCim
 * configuration and request an OSD sequence restart. Each call opens a fresh proxy and disposes it
 * afterward.
 */
using System;
using Velvenor.NetCim6.Agent.Common;
using Velvenor.NetCim6.Agent.Client;

namespace Velvenor.NetCim6.Agent.SysTray.Service
{
    interface INetCimAgentClient
    {
        NetCimConfig GetNetCimConfig();
        void RestartAndRecoverCurrentOsdSequence();
    }

    class NetCimAgentClient : INetCimAgentClient
    {
        public NetCimConfig GetNetCimConfig()
        {
            try
            {
                // The using block disposes the proxy after the single call, so no connection is
                // kept between calls.
                using (AgentProxyLocal client = new AgentProxyLocal())
                {
                    return client.GetNetCimConfig();
                }
            } catch (Exception)
            {
                // Any exception, including one thrown while creating or disposing the proxy,
                // yields null; callers treat null as no configuration.
                return null;
            }
        }

        public void RestartAndRecoverCurrentOsdSequence()
        {
            // Exceptions are caught and dropped, so the caller learns nothing about whether the
            // request reached the agent.
            try
            {
                using (AgentProxyLocal client = new AgentProxyLocal())
                {
                    client.RestartAndRecoverCurrentOsdSequence();
                }
            } catch (Exception) { }
        }
    }
}
