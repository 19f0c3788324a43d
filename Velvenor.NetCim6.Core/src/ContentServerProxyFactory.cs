/*
 * Implements the proxy factory interface by constructing a new ContentServerProxy on every call,
 * passing port 80 when the caller gives none.
 */
namespace Velvenor.NetCim6.Core
{
    using Velvenor.NetCim6.ContentServer.Common;
    using Velvenor.NetCim6.ContentServer.Client;

    internal class ContentServerProxyFactory : IContentServerProxyFactory
    {
        public IContentServer CreateContentServerProxy(string serverName, int port = 80)
        {
            return new ContentServerProxy(serverName, port);
        }
    }
}
