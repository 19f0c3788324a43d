using Velvenor.NetCim6.Agent.Common;

namespace Velvenor.NetCim6.Agent.Core
{
    /// <summary>
    /// Reader for get a NetCimConfig
    /// </summary>
    public interface INetCimConfigReader
    {
        /// <summary>
        /// Reads the NetCimConfig
        /// </summary>
        /// <returns>a Velvenor.NetCim6.Agent.Common.NetCimConfig with values from the config</returns>
        NetCimConfig Read();
    }
}
