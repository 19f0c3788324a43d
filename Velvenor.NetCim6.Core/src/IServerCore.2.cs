using System;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostRuntimeManagement;

namespace Velvenor.NetCim6.Core
{
    /// <summary>
    /// The server core also exposes the public server contract and must be disposed.
    /// </summary>
    internal interface IServerCore : INetCimServer, IDisposable
    {
        /// <summary>
        /// Gets the access to all agent runtime manager.
        /// </summary>
        IAgentRuntimeManager AccessToAllAgentRuntimeManager { get; }

        /// <summary>
        /// Access to the REST form of the host runtime manager.
        /// </summary>
        IHostRuntimeManagerREST HostRuntimeManagerREST { get; }

        /// <summary>
        /// Start the server core
        /// </summary>
        void Start();

        /// <summary>
        /// Stop the server core
        /// </summary>
        void Stop();
    }
}
