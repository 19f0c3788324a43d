/*
 * Creates a client proxy for a named content server; the port is 80 when omitted.
 */
using Velvenor.NetCim6.ContentServer.Common;
using Velvenor.NetCim6.ContentServer.Client;

namespace Velvenor.NetCim6.Core
{
    internal interface IContentServerProxyFactory
    {
        IContentServer CreateContentServerProxy(string serverName, int port = 80);
    }
}
