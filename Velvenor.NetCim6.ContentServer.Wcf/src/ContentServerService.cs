/*
 * Windows service that builds the content server's parts from appSettings in its constructor. On
 * start it opens the WCF host and then starts the download client and the multicast server; on
 * stop it shuts them down in the same order.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
using log4net;
using Velvenor.NetCim6.Common.PackageManagement;
using Velvenor.NetCim6.ContentServer.Core;
using Velvenor.NetCim6.Multicast.Server;

namespace Velvenor.NetCim6.ContentServer.Wcf
{
    /// <summary>
    /// The content server: the download client keeps the packages the server distributes to this content server
    /// (appSetting ContentServerName) under PackageRootPath, and WcfContentServer takes the server's Refresh and
    /// PushHosts at ContentServerBaseAddress/ContentServer. The multicast server serves the files under PackageRootPath
    /// to the hosts that ask for them on MulticastCommandPort.
    /// </summary>
    public class ContentServerService : ServiceBase
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly PackageDownloadClient packageDownloadClient;
        private readonly WcfContentServer wcfContentServer;
        private readonly MulticastProviderServer multicastProviderServer;

        /// <summary>
        /// Null until OnStart runs, which is why OnStop uses null-conditional calls.
        /// </summary>
        private ServiceHost host;

        public ContentServerService()
        {
            ServiceName = "NetCimContentServer";

            // Any missing or malformed setting makes a Parse call or GetFullPath throw. The error
            // is logged and rethrown, so the service object is never created.
            try
            {
                NameValueCollection settings = ConfigurationManager.AppSettings;
                // A full path: the local resource listing takes the root off each file's full path.
                string packageRootPath = Path.GetFullPath(settings["PackageRootPath"]);
                // A single instance is shared by the download client and the register process.
                var distributedPackageManager = new DistributedPackageManagerAccess();
                // MaxCaptureRetries must parse as an integer; CaptureRetryInterval, CheckInterval
                // and ResponseInterval must parse as TimeSpan strings such as 00:05:00.
                var downloadProcess = new DownloadProcess(settings["NetCimServerName"], packageRootPath, int.Parse(settings["MaxCaptureRetries"]),
                    TimeSpan.Parse(settings["CaptureRetryInterval"]), new PackageManagerAccess(), new ResourceReader());
                packageDownloadClient = new PackageDownloadClient(settings["ContentServerName"], TimeSpan.Parse(settings["CheckInterval"]),
                    TimeSpan.Parse(settings["ResponseInterval"]), distributedPackageManager, downloadProcess, new CleanupProcess(packageRootPath),
                    new RegisterProcess(packageRootPath, distributedPackageManager));
                var hostPushHandler = new HostPushHandler(new HostAgentProxyFactory(), new NetworkHelper());
                wcfContentServer = new WcfContentServer(new ContentServerCore(packageDownloadClient, hostPushHandler));
                // MulticastLogLevel must be a LogLevel member name, and Enum.Parse matches it
                // case-sensitively.
                multicastProviderServer = new MulticastProviderServer(packageRootPath, IPAddress.Parse(settings["MulticastInterfaceIPAddress"]),
                    int.Parse(settings["MulticastCommandPort"]), IPAddress.Parse(settings["MulticastSenderIPAddress"]), int.Parse(settings["MulticastSenderPort"]),
                    int.Parse(settings["MulticastChunkSize"]), int.Parse(settings["MulticastSendRate"]), int.Parse(settings["MulticastTtl"]),
                    (LogLevel)Enum.Parse(typeof(LogLevel), settings["MulticastLogLevel"]));
                // Routes multicast log events of level Warning or above to log4net Warn, and all
                // other events to Info.
                multicastProviderServer.LogMessageReceived += (sender, e) => (e.Level >= LogLevel.Warning ? (Action<object>)Log.Warn : Log.Info)("Multicast: " + e.Message);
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
                multicastProviderServer.Start();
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
                // Close is used only for an opened host; a faulted or never-opened host is aborted
                // instead.
                if (host?.State == CommunicationState.Opened) host.Close(); else host?.Abort();
                packageDownloadClient.Stop();
                multicastProviderServer.Stop();
            }
            catch (Exception ex)
            {
                // An exception in one stop step skips the steps after it, and it is logged but not
                // rethrown.
                Log.Error("An error occured when stopping the service.", ex);
            }
        }
    }
}
