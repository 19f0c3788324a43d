/*
 * Factory contract producing either a NetCim server proxy or its REST counterpart.
 */
using Velvenor.NetCim6.Client;
namespace Velvenor.NetCim6.OsdHandler.Core
{    
    public interface INetCimServerProxyFactory
    {
        NetCimServerProxy CreateNetCimServerProxy();

        NetCimServerRESTProxy CreateNetCimServerRESTProxy();
    }
}
