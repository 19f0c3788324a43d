/*
 * Builds NetCim server proxies for one host and port, and decides whether to attach credentials
 * from the values stored at construction.
 */
using Velvenor.NetCim6.Client;
using System.Net;
using System.Security;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    public class NetCimServerProxyFactory : INetCimServerProxyFactory
    {
        private string hostName;
        private int port;
        private string userName;
        private SecureString password;

        public NetCimServerProxyFactory(
            string hostName, int port,
            string userName, SecureString password)
        {
            this.hostName = hostName;
            this.port = port;
            this.userName = userName;
            this.password = password;
        }

        public NetCimServerProxy CreateNetCimServerProxy()
        {
            // Credentials are attached only when the user name is non-empty and a password is
            // present. For example, a user name with a null password falls back to a proxy without
            // credentials.
            if (!(string.IsNullOrEmpty(userName)) && password != null)
            {
                var credential = new NetworkCredential(userName, password);
                return new NetCimServerProxy(credential, hostName, port);
            }

            return new NetCimServerProxy(hostName, port);
        }

        public NetCimServerRESTProxy CreateNetCimServerRESTProxy()
        {
            // The REST proxy is built from host and port alone, without the stored user name or
            // password.
            return new NetCimServerRESTProxy(hostName, port);
        }
    }
}
