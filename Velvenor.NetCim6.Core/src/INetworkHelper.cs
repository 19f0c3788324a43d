namespace Velvenor.NetCim6.Core
{
    /// <summary>
    /// Defines the contract for a abstraction on top of changing network interfaces.
    /// </summary>
    internal interface INetworkHelper
    {
        /// <summary>
        /// Send a ping to the hostname.
        /// </summary>
        /// <returns>Success status of the ping.</returns>
        bool Ping(string hostName);
    }
}
