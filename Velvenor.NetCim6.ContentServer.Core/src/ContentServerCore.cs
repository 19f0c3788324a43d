using System.Collections.Generic;
using Velvenor.NetCim6.ContentServer.Common;
using Velvenor.NetCim6.ContentServer.Common.HostPushManagement;

namespace Velvenor.NetCim6.ContentServer.Core
{
    /// <summary>
    /// The content server's core behind its WCF service: Refresh goes to the download client, PushHosts to the
    /// host push handler.
    /// </summary>
    internal class ContentServerCore : IContentServer
    {
        private readonly IPackageDownloadClient packageDownloadClient;
        private readonly IHostPushHandler hostPushHandler;

        public ContentServerCore(IPackageDownloadClient packageDownloadClient, IHostPushHandler hostPushHandler)
        {
            this.packageDownloadClient = packageDownloadClient;
            this.hostPushHandler = hostPushHandler;
        }

        public void Refresh()
        {
            this.packageDownloadClient.Refresh();
        }

        public void PushHosts(IEnumerable<HostPushConfiguration> hostPushConfigurations)
        {
            this.hostPushHandler.PushHosts(hostPushConfigurations);
        }
    }
}
