using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
using log4net;
using Velvenor.NetCim6.Common.PackageManagement;
using Velvenor.NetCim6.ContentServer.Core;

namespace Velvenor.NetCim6.ContentServer.Wcf
{
    /// <summary>
    /// The content server: the download client keeps the packages the server distributes to this content server
    /// (appSetting ContentServerName) under PackageRootPath, and WcfContentServer takes the server's Refresh and
    /// PushHosts at ContentServerBaseAddress/ContentServer.
    /// </summary>
    public class ContentServerService : ServiceBase
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly PackageDownloadClient packageDownloadClient;
        private readonly WcfContentServer wcfContentServer;

        private ServiceHost host;

        public ContentServerService()
        {
            ServiceName = "NetCimContentServer";

            try
            {
                NameValueCollection settings = ConfigurationManager.AppSettings;
                string packageRootPath = settings["PackageRootPath"];
                var distributedPackageManager = new DistributedPackageManagerAccess();
                var downloadProcess = new DownloadProcess(settings["NetCimServerName"], packageRootPath, int.Parse(settings["MaxCaptureRetries"]),
                    TimeSpan.Parse(settings["CaptureRetryInterval"]), new PackageManagerAccess(), new ResourceReader());
                packageDownloadClient = new PackageDownloadClient(settings["ContentServerName"], TimeSpan.Parse(settings["CheckInterval"]),
                    TimeSpan.Parse(settings["ResponseInterval"]), distributedPackageManager, downloadProcess, new CleanupProcess(packageRootPath),
                    new RegisterProcess(packageRootPath, distributedPackageManager));
                var hostPushHandler = new HostPushHandler(new HostAgentProxyFactory(), new NetworkHelper());
                wcfContentServer = new WcfContentServer(new ContentServerCore(packageDownloadClient, hostPushHandler));
            }
            catch (Exception e)
            {
                Log.Error("Failed to instantiate the content server.", e);
                throw;
            }
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                host = new ServiceHost(wcfContentServer, new Uri(new Uri(ConfigurationManager.AppSettings["ContentServerBaseAddress"]), "ContentServer"));
                host.Open();
                packageDownloadClient.Start();
            }
            catch (Exception ex)
            {
                Log.Error("Failed to start service.", ex);
                throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                if (host?.State == CommunicationState.Opened) host.Close(); else host?.Abort();
                packageDownloadClient.Stop();
            }
            catch (Exception ex)
            {
                Log.Error("An error occured when stopping the service.", ex);
            }
        }
    }
}
