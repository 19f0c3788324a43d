/*
 * Builds the two download client types, multicast and unicast, from the content server and package
 * root settings, and passes the multicast tuning values through unchanged.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
  using Velvenor.NetCim6.Multicast.Client;

  internal class DownloadClientFactory
  {
    public IDownloadClient CreateMulticastDownloadClient(
      string contentServerName,
      string packageRootPath,
      int serverCommandPort,
      int timeout,
      int retransmissionLimit,
      LogLevel logLevel)
    {
      return new MulticastDownloadClient(contentServerName, packageRootPath, serverCommandPort, timeout, retransmissionLimit, logLevel);
    }

    /// <summary>
    /// Unicast downloads are served by UnicastDownloadClient2, not by UnicastDownloadClient.
    /// </summary>
    public IDownloadClient CreateUnicastDownloadClient(string contentServerName, string packageRootPath)
    {
      return new UnicastDownloadClient2(contentServerName, packageRootPath);
    }
  }
}
