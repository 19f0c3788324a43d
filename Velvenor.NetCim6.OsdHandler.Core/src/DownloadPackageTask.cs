/*
 * Runs in WinPE as the package download task. The analysed file resources go into one
 * PackageResourceCollection that every download client shares: each client gets the files still
 * listed for its content server and removes those it completed, so the later multicast, internal
 * HTTP and external HTTP attempts see only what is left. A DownloadProgressManager sized by the
 * total byte count turns per-file progress into step 2 events. A status monitor records each
 * client's run and is saved as a CSV in the log directory.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    using log4net;

    using Velvenor.NetCim6.Common.HostRuntimeManagement;
    using Velvenor.NetCim6.Common.PackageManagement;
    using Velvenor.NetCim6.Multicast.Client;
    using Velvenor.NetCim6.OsdHandler.Core.Monitoring;

    /// <summary>
    /// Brings the local package folder to the analysed state: step 1 prepares the folders, step 2
    /// downloads the new and modified files from the content servers the server maps them to, by
    /// multicast first when the job enables it (files from the minimum size up), then over HTTP from
    /// each server's internal and then external name. The task fails when a file is left over.
    /// </summary>
    [Serializable]
    public class DownloadPackageTask : AbstractTask
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string StatusFileName = "PackageResourceStatus.csv";

        private readonly bool multicastEnabled;

        private readonly MulticastConfig multicastConfig;

        private readonly PackageAnalyseResult packageAnalyseResult;

        public DownloadPackageTask(bool multicastEnabled, MulticastConfig multicastConfig, PackageAnalyseResult packageAnalyseResult)
            : base(TaskType.DownloadPackages, ExecContext.WinPE)
        {
            this.packageAnalyseResult = packageAnalyseResult ?? throw new ArgumentNullException("packageAnalyseResult");
            // Multicast counts as enabled only when a config is given, so the later reads of
            // multicastConfig never meet null.
            this.multicastEnabled = multicastEnabled && multicastConfig != null;
            this.multicastConfig = multicastConfig;
        }

        protected override TaskResult DoExec(IHandlerEnvironment environment)
        {
            var packageDirectoryPath = environment.PackageDirectoryPath;
            this.OnProgressChanged(new ProgressChangedEventArgs { TaskStepNumber = 1, TotalTaskSteps = 2, Message = "Prepare packages" });
            new PackagePreparer(environment.FileSystemHelper).PreparePackages(packageDirectoryPath,
                this.packageAnalyseResult.PackageReferenceStates, this.packageAnalyseResult.PackageResourceStates);

            // Resources of other types, or in state Unknown, are not queued for download; step 1
            // still prepares with all the states.
            var resources = this.packageAnalyseResult.PackageResourceStates
                .Where(x => x.ResourceInfo.Type == ResourceType.File && x.State != ResourceState.Unknown)
                .Select(x => new PackageResource(x.PackageReference, x.ResourceInfo)).ToList();
            if (!resources.Any())
            {
                // With nothing to download, the task returns the same result as a complete
                // download, without asking for content servers.
                return new TaskResult(false);
            }

            var packageReferences = resources.Select(x => x.PackageReference).Distinct().ToArray();
            // The map pairs each content server (Key) with what it serves (Value); the collection
            // filters its remaining files by that Value.
            var contentServers = environment.HostRuntimeManager.GetContentServerPackageMap(environment.SMBiosGuid, packageReferences).ContentServers;
            var monitor = new PackageResourceStatusMonitor(this.packageAnalyseResult, contentServers);
            var collection = new PackageResourceCollection(resources);
            var factory = new DownloadClientFactory();

            // Sizes missing from the resource info count as 0 in the total that the percentage is
            // based on.
            using (var progressManager = new DownloadProgressManager(resources.Sum(x => x.ResourceInfo.Size ?? 0)))
            {
                progressManager.DownloadProgressChanged += (sender, e) => this.OnProgressChanged(new ProgressChangedEventArgs
                {
                    TaskStepNumber = 2,
                    TotalTaskSteps = 2,
                    Percentage = e.Progress,
                    Message = "Download packages",
                    ExtendedValues = new Dictionary<string, string> { { "BytesPerSecond", e.BytesPerSecond.ToString() }, { "TransferMethod", e.TransferMethod } }
                });
                progressManager.Start();

                // Servers are tried in map order; a file downloaded from one server leaves the
                // collection, so later servers are not asked for it.
                foreach (var contentServer in contentServers)
                {
                    if (this.multicastEnabled)
                    {
                        // Files from the minimum size up go to multicast; the smaller rest is
                        // passed only so the monitor can record them, and they wait for HTTP.
                        var multicastResources = collection.ListPackageResources(contentServer.Value, this.multicastConfig.MinimumFileSize).ToList();
                        // With a 1 MB minimum, files of 4 MB and 200 KB split into one multicast
                        // file and one too small file.
                        var tooSmallResources = collection.ListPackageResources(contentServer.Value).Except(multicastResources).ToList();
                        using (var client = factory.CreateMulticastDownloadClient(contentServer.Key.InternalName, packageDirectoryPath, this.multicastConfig.CommandPort,
                            (int)this.multicastConfig.ConnectionTimeout.TotalMilliseconds, this.multicastConfig.RetransmissionLimit, LogLevel.Info))
                        {
                            Download(client, multicastResources, collection, monitor, progressManager, contentServer.Key.ID, ContentServerInterfaceType.Internal, DownloadClientType.Multicast, tooSmallResources);
                        }
                    }

                    using (var client = factory.CreateUnicastDownloadClient(contentServer.Key.InternalName, packageDirectoryPath))
                    {
                        // The HTTP pass lists the server's files again, now without those that
                        // multicast completed.
                        Download(client, collection.ListPackageResources(contentServer.Value).ToList(), collection, monitor, progressManager, contentServer.Key.ID, ContentServerInterfaceType.Internal, DownloadClientType.Http);
                    }

                    // The external name is tried only when set, and only for the files that both
                    // earlier passes left.
                    if (!string.IsNullOrEmpty(contentServer.Key.ExternalName))
                    {
                        using (var client = factory.CreateUnicastDownloadClient(contentServer.Key.ExternalName, packageDirectoryPath))
                        {
                            Download(client, collection.ListPackageResources(contentServer.Value).ToList(), collection, monitor, progressManager, contentServer.Key.ID, ContentServerInterfaceType.External, DownloadClientType.Http);
                        }
                    }
                }

                progressManager.Stop(TimeSpan.FromSeconds(10));
            }

            // Saving the status file is best effort: a missing log directory skips it and a
            // failure is only logged, so the result depends on the downloads alone.
            try
            {
                if (environment.FileSystemHelper.DirectoryExists(environment.LogDirectoryPath))
                {
                    monitor.Save(Path.Combine(environment.LogDirectoryPath, StatusFileName));
                }
            }
            catch (Exception exception)
            {
                Log.Warn("Saving the package resource status failed", exception);
            }

            // Files still in the collection for any of the packages are the ones that no server
            // delivered.
            var missing = collection.ListPackageResources(packageReferences).ToList();
            if (missing.Any())
            {
                // The message gives the count and the first file left, in the form
                // "PackageID\Path".
                return new TaskResult(string.Format("{0} package files could not be downloaded, first: '{1}\\{2}'", missing.Count, missing[0].PackageReference.PackageID, missing[0].ResourceInfo.Path), false);
            }

            return new TaskResult(false);
        }

        /// <summary>
        /// Downloads the resources with one client, drops those it completed from the collection and
        /// feeds its progress to the progress manager.
        /// </summary>
        private static void Download(IDownloadClient client, List<PackageResource> resources, PackageResourceCollection collection, PackageResourceStatusMonitor monitor,
            DownloadProgressManager progressManager, int contentServerID, ContentServerInterfaceType interfaceType, DownloadClientType clientType, IEnumerable<PackageResource> tooSmallResources = null)
        {
            // An empty list returns before the client is subscribed or monitored, so the monitor
            // makes no entry for it.
            if (!resources.Any())
            {
                return;
            }

            // The handler is kept in a variable so that the finally block can unsubscribe exactly
            // this handler.
            EventHandler<DownloadFileProgressChangedEventArgs> progressChanged = (sender, e) => progressManager.UpdateFile(e.FileName, e.BytesReceived, client.TransferMethod);
            client.DownloadFileProgressChanged += progressChanged;
            monitor.StartDownloadClientMonitor(client, contentServerID, interfaceType, clientType, tooSmallResources);
            try
            {
                // DownloadFiles returns the resources it completed; only those leave the
                // collection, and the rest stay for the next client.
                var completed = client.DownloadFiles(resources).ToList();
                collection.DeletePackageResources(completed);
                Log.InfoFormat("{0} of {1} files downloaded by {2}", completed.Count, resources.Count, client.TransferMethod);
            }
            finally
            {
                // The finally block stops the monitor and unsubscribes even when DownloadFiles
                // throws; the exception still leaves the task.
                monitor.StopDownloadClientMonitor();
                client.DownloadFileProgressChanged -= progressChanged;
            }
        }
    }
}
