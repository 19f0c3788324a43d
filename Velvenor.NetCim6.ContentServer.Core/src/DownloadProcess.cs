using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using log4net;
using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.ContentServer.Core
{
    public class DownloadProcess : AbstractDownloadProcess
    {
        private readonly string netCimServerName;
        private readonly string packageRootPath;
        private readonly Int32 maxCaptureRetries;
        private readonly TimeSpan captureRetryInterval;
        private readonly IPackageManagerAccess packageManager;
        private readonly IResourceReader resourceReader;

        private ManualResetEvent downloadFileCompleted;
        private volatile WebClient webClient;
        private Exception downloadFileError;
        private CancellationTokenSource cancellationTokenSource;

        public DownloadProcess(String netCimServerName, String packageRootPath,  Int32 maxCaptureRetries, TimeSpan captureRetryInterval, IPackageManagerAccess packageManager, IResourceReader resourceReader)
        {
            if (String.IsNullOrEmpty(netCimServerName))    { throw new ArgumentException("netCimServerName is null or empty"); } 
            if (String.IsNullOrEmpty(packageRootPath))     { throw new ArgumentException("packageRootPath is null or empty"); }
            if (maxCaptureRetries <= 0)                     { throw new ArgumentException("maxCaptureRetries must be greater than 0"); }
            if (packageManager == null)                     { throw new ArgumentNullException("packageManager"); }
            if (resourceReader == null)                     { throw new ArgumentNullException("resourceReader"); }

            this.netCimServerName         = netCimServerName;
            this.packageRootPath          = packageRootPath;
            this.maxCaptureRetries        = maxCaptureRetries;
            this.captureRetryInterval     = captureRetryInterval;
            this.packageManager           = packageManager;
            this.resourceReader           = resourceReader;

			this.downloadFileCompleted    = null;
            this.webClient                = null;
            this.downloadFileError        = null;
            this.cancellationTokenSource  = null;
        }

        private static void CreateDirectory(String directoryName)
        {
            Directory.CreateDirectory(directoryName);

            Log.DebugFormat("Create directory successfully done. DirectoryName: '{0}'", directoryName);
        }

        private static void RenameDirectory(String sourceDirectoryName, String destDirectoryName, Int32 numRetries, TimeSpan retryInterval, CancellationToken cancellationToken)
        {
            var currRetry = numRetries;
            var success   = false;

            Exception resultException = null;

            while (!cancellationToken.IsCancellationRequested && !success && currRetry > 0)
            {
                try
                {
                    Directory.Move(sourceDirectoryName, destDirectoryName);

                    success = true;

                    Log.DebugFormat("Rename directory successfully done. SourceDirectoryName: '{0}', DestDirectoryName: '{1}'", sourceDirectoryName, destDirectoryName);
                }
                catch(Exception ex)
                {
                    Log.Debug("Rename directory failed", ex);

                    success = false;
                    resultException = ex;
                }

                var waitTime = (Int32)retryInterval.TotalMilliseconds;
                while(!cancellationToken.IsCancellationRequested && !success && waitTime > 0)
                {
                    var sleepMillisecnods = 200;

                    Thread.Sleep(sleepMillisecnods);

                    waitTime -= sleepMillisecnods;
                }

                currRetry--;
            }

            if (cancellationToken.IsCancellationRequested)
            {
                throw new OperationCanceledException();
            }

            if (!success && resultException != null)
            {
                throw resultException;
            }
        }

        private String CapturePackageDirectory(String packageID, out String errorMessage)
        {
            try
            {
                Log.DebugFormat("Capture package directory. PackageID: '{0}'", packageID);

                var captDirName = $"{packageID}_$$$";
                var packageDir   = System.IO.Path.Combine(packageRootPath, captDirName);

                if (!Directory.Exists(packageDir))
                {
                    var di = new DirectoryInfo(packageRootPath);

                    var globDirName = $"{packageID}_*";
                    var searchDirs = di.GetDirectories(globDirName, SearchOption.TopDirectoryOnly);

                    if (searchDirs.Length > 0)
                    {
                        var oldDirectory = searchDirs.FirstOrDefault();

                        if (string.Compare(oldDirectory.FullName, packageDir, StringComparison.InvariantCultureIgnoreCase) != 0)
                            RenameDirectory(oldDirectory.FullName, packageDir, maxCaptureRetries, captureRetryInterval, cancellationTokenSource.Token);
                    }
                    else
                    {
                        CreateDirectory(packageDir);
                    }
                    
                }

                Log.DebugFormat("Capture package directory successfully done. PackageDirectory: '{0}'", packageDir);

                errorMessage = null;

                return packageDir;
            }
            catch(Exception ex)
            {
                Log.Error("Capture package directory failed", ex);

                errorMessage = $"Capture package directory failed. {ex.Message}";

                return null;
            }
        }

        private ResourceSummary RequestSourcePackageResourceSummary(String packageID, int revision, out String errorMessage)
        {
            try
            {
                Log.DebugFormat("Request source package resource summary. PackageID: '{0}', Revision: '{1}'", packageID, revision);

                var resourceSummary = this.packageManager.GetPackageResourceSummary(packageID, revision);

                Log.Debug("Request source package resource summary successfully done");

                errorMessage = null;

                return resourceSummary;
            }
            catch(Exception ex)
            {
                Log.Error("Request source package resource summary failed", ex);

                errorMessage = $"Request source package resource summary failed. {ex.Message}";

                return null;
            }
        }

        private ResourceSummary ReadLocalPackageResourceSummary(String packagePath, out String errorMessage)
        {
            try
            {
                Log.Debug("Read local package resource summary");

                var resourceSummary = new ResourceSummary()
                {
                    ResourceInfos = resourceReader.GetResources(packagePath).ToList()
                };

                Log.Debug("Read local package resource summary successfully done");

                errorMessage = null;

                return resourceSummary;
            }
            catch (Exception ex)
            {
                Log.Error("Read local package resource summary failed", ex);

                errorMessage = $"Read local package resource summary failed. {ex.Message}";

                return null;
            }
        }
        class PackageAnalyseResult
        {
            public IEnumerable<String> DirectoriesUnknown { get; set; }
            public IEnumerable<String> DirectoriesNew { get; set; }
            public IEnumerable<FileResourceInfo> FilesModified { get; set; }
            public IEnumerable<String> FilesUnknown { get; set; }
            public IEnumerable<FileResourceInfo> FilesNew { get; set; }
        }
        private static PackageAnalyseResult AnalysePackageResources(ResourceSummary remotePackageResourceSummary,  ResourceSummary localPackageResourceSummary, out String errorMessage)
        {
            try
            {
                Log.Debug("Analyse package resources");

                var remoteResourceInfos = remotePackageResourceSummary.ResourceInfos;
                var localResourceInfos = localPackageResourceSummary.ResourceInfos;

                var sharedResourceInfos = from remoteResourceInfo in remoteResourceInfos
                                          join localResourceInfo in localResourceInfos on remoteResourceInfo.Path.ToLower() equals localResourceInfo.Path.ToLower()
                                          select new
                                          {
                                              remoteResourceInfo,
                                              localResourceInfo
                                          };

                // Times are compared to the microsecond: Mono sets file times to the microsecond only, so a
                // downloaded file would otherwise count as modified in every later round.
                var filesModified =  from x in sharedResourceInfos where x.remoteResourceInfo.Type == ResourceType.File && 
                                                                         (x.remoteResourceInfo.Size != x.localResourceInfo.Size || 
                                                                          x.remoteResourceInfo.ModifiedTime?.Ticks / 10 != x.localResourceInfo.ModifiedTime?.Ticks / 10)
                                      select new FileResourceInfo()
                                      {
                                          Path             = x.remoteResourceInfo.Path,
                                          ModifiedDateUtc  = x.remoteResourceInfo.ModifiedTime.Value,
                                          Size             = x.remoteResourceInfo.Size.Value
                                      };

                var remoteItems = remoteResourceInfos.Select(x => x.Path.ToLower()).ToList();
                var localItems = localResourceInfos.Select(x => x.Path.ToLower()).ToList();

                var unknown   =     from path         in  localItems.Except(remoteItems) 
                                join localResourceInfo  in  localResourceInfos    on path    equals     localResourceInfo.Path.ToLower()
                                select localResourceInfo;

                var @new      =     from path         in   remoteItems.Except(localItems) 
                                join remoteResourceInfo in  remoteResourceInfos   on path    equals     remoteResourceInfo.Path.ToLower()
                                select remoteResourceInfo;

                var result = new PackageAnalyseResult()
                {
                    DirectoriesUnknown   = (from x in unknown where x.Type == ResourceType.Directory select x.Path).ToList(),
                    DirectoriesNew       = (from x in @new     where x.Type == ResourceType.Directory select x.Path).ToList(),

                    FilesModified        = filesModified.ToList(),

                    FilesUnknown         = (from x in unknown  where x.Type == ResourceType.File select x.Path).ToList(),
                    FilesNew             = (from x in @new     where x.Type == ResourceType.File select new FileResourceInfo()
                                                                                                          {
                                                                                                              Path            = x.Path,
                                                                                                              ModifiedDateUtc = x.ModifiedTime.Value,
                                                                                                              Size            = x.Size.Value
                                                                                                          }
                                                                    ).ToList()
                };

                Log.Debug("Analyse package resources successfully done");

                errorMessage = null;

                return result;
            }
            catch (Exception ex)
            {
                Log.Error("Analyse package resources failed", ex);

                errorMessage = string.Format("Analyse package resources failed. {0}", ex.Message);

                return null;
            }
        }

        private static String CombinePackagePath(String packagePath, String resourcePath)
        {
            var combinedPath = System.IO.Path.Combine(packagePath, resourcePath);

            var baseFullPath = System.IO.Path.GetFullPath(packagePath).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            var fullPath     = System.IO.Path.GetFullPath(combinedPath).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);

            if (!string.Equals(fullPath, baseFullPath, StringComparison.OrdinalIgnoreCase) &&
                !fullPath.StartsWith(baseFullPath + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException($"Resource path '{resourcePath}' is outside of the package directory");
            }

            return combinedPath;
        }

        private static bool PreparePackageStructure(string packagePath, PackageAnalyseResult analyseResult, out String errorMessage)
        {
            try
            {
                Log.Debug("Prepare package structure");

                foreach (var item in analyseResult.DirectoriesUnknown)
                {
                    var dirName = CombinePackagePath(packagePath, item);

                    if (Directory.Exists(dirName))
                    {
                        Directory.Delete(dirName, true);
                    }
                }

                foreach (var item in analyseResult.FilesUnknown)
                {
                    var fileName = CombinePackagePath(packagePath, item);

                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }
                }

                foreach (var item in analyseResult.DirectoriesNew)
                {
                    var dirName = CombinePackagePath(packagePath, item);
                    Directory.CreateDirectory(dirName);
                }

                Log.Debug("Prepare package structure successfully done");

                errorMessage = null;

                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Prepare package structure failed", ex);

                errorMessage = string.Format("Prepare package structure failed. {0}", ex.Message);
                return false;
            }
        }

        private static void SetLastWriteTime(FileResourceInfo resourceInfo, String fileName)
        {
            try
            {
                File.SetLastWriteTimeUtc(fileName, resourceInfo.ModifiedDateUtc);
            }
            catch(Exception ex)
            {
                Log.Error("Set last modified time failed", ex);
            }
        }

        private class FileResourceInfo
        {
            public String   Path { get; set; }
            public DateTime ModifiedDateUtc { get; set; }
            public Int64    Size { get; set; }
        }

        private bool DownloadPackageResources(String packageID, String packagePath, IEnumerable<FileResourceInfo> resourceInfos, out String errorMessage)
        {
            try
            {
                Log.Debug("Download package resources");

                var resourceInfoQueue = new Queue<FileResourceInfo>(resourceInfos);

				this.downloadFileError = null;

                String webClientErrorMessage = null;

                if (resourceInfoQueue.Count > 0)
                {
                    this.downloadFileCompleted = new ManualResetEvent(false);

                    this.webClient = new WebClient();
                    this.webClient.DownloadFileCompleted += webClient_DownloadFileCompleted;

                    while (resourceInfoQueue.Count > 0 && downloadFileError == null && !cancellationTokenSource.Token.IsCancellationRequested)
                    {
                        var resourceInfo = resourceInfoQueue.Dequeue();

                        downloadFileCompleted.Reset();

                        var sourceFileName = new Uri($"http://{netCimServerName}/netcimsource/{packageID}/{resourceInfo.Path}");
                        var destFileName = CombinePackagePath(packagePath, resourceInfo.Path);

                        Log.DebugFormat("Download file. SourceFileName: '{0}', DestFileName: '{1}', Size: '{2}'", sourceFileName, destFileName, resourceInfo.Size);

                        webClient.DownloadFileAsync(sourceFileName, destFileName);

                        downloadFileCompleted.WaitOne();

                        if (this.downloadFileError == null)
                        {
                            SetLastWriteTime(resourceInfo, destFileName);

                            Log.DebugFormat("Download file successfully done. SourceFileName: '{0}', DestFileName: '{1}', Size:'{2}'", sourceFileName, destFileName, resourceInfo.Size);
                        }
                        else
                        {
                            Log.ErrorFormat("Download file failed. SourceFileName: '{0}', DestFileName: '{1}', Size: '{2}'", sourceFileName, destFileName, resourceInfo.Size);

                            webClientErrorMessage = $"Download file '{sourceFileName}' failed. {downloadFileError.Message}";
                        }
                    }
                }

                var result = resourceInfoQueue.Count == 0 && downloadFileError == null && !cancellationTokenSource.Token.IsCancellationRequested;

                errorMessage = result ? null : (webClientErrorMessage ?? "Download package resources cancelled");

                Log.DebugFormat("Download package resources completed. Result: '{0}'", result);

                return result;
            }
            catch(Exception ex)
            {
                Log.Error("Download package resources failed", ex);

                errorMessage = $"Download package resources failed. {ex.Message}";

                return false;
            }
            finally
            {
                if (downloadFileCompleted != null)
                {
                    downloadFileCompleted.Dispose();
                    downloadFileCompleted = null;
                }

                if (webClient != null)
                {
                    webClient.DownloadFileCompleted -= webClient_DownloadFileCompleted;
                    webClient.Dispose();
                    webClient = null;
                }
            }
        }

        void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                Log.Debug("Download file cancelled");
            }

            if (e.Error != null)
            {
                downloadFileError = e.Error;

                Log.Error("Download file failed", e.Error);
            }

            downloadFileCompleted.Set();
        }

        private bool PublishPackageDirectory(String packageID, int revision, out String errorMessage)
        {
            try
            {
                Log.Debug("Publish package directory");

                var captPackageDirName = $"{packageID}_$$$";
                var dstPackageDirName =  $"{packageID}_{revision}";

                var packageDir     = System.IO.Path.Combine(packageRootPath, captPackageDirName);
                var publishDirName = System.IO.Path.Combine(packageRootPath, dstPackageDirName);


                Directory.Move(packageDir, publishDirName);

                Log.DebugFormat("Publish package directory successfully done. PackageDirectory: '{0}'", publishDirName);

                errorMessage = null;

                return true;
            }
            catch(Exception ex)
            {
                Log.Error("Publish package directory failed", ex);

                errorMessage = string.Format("Publish package directory failed. {0}", ex.Message);

                return false;
            }
        }
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected override string DoExec(DistributedPackage distributedPackage)
        {
            Log.Debug("Start download process");
            cancellationTokenSource = new CancellationTokenSource();

            String errorMessage = null;

            // Capture package
            var packageDir = CapturePackageDirectory(distributedPackage.PackageID, out errorMessage);
            if (!string.IsNullOrEmpty(packageDir))
            {
                // Request source package resource info.
                var remotePackageResourceSummary = RequestSourcePackageResourceSummary(distributedPackage.PackageID, distributedPackage.Revision, out errorMessage);
                if (remotePackageResourceSummary != null)
                {
                    // Read local package resource info.
                    var localPackageResourceSummary = ReadLocalPackageResourceSummary(packageDir, out errorMessage);
                    if (localPackageResourceSummary != null)
                    {
                        // Analyse package resources
                        var analyseResult = AnalysePackageResources(remotePackageResourceSummary, localPackageResourceSummary, out errorMessage);
                        if (analyseResult != null)
                        {
                            // Remove unknown files and directories, create directories.
                            if (PreparePackageStructure(packageDir, analyseResult, out errorMessage))
                            {
                                var filesToDownload = analyseResult.FilesModified.Concat(analyseResult.FilesNew);

                                if (DownloadPackageResources(distributedPackage.PackageID, packageDir, filesToDownload, out errorMessage))
                                {
                                    PublishPackageDirectory(distributedPackage.PackageID, distributedPackage.Revision, out errorMessage);
                                }
                            }
                        }
                    }
                }
            }

            Log.DebugFormat("Download process completed. ErrorMessage: '{0}'", errorMessage);
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Dispose();
                cancellationTokenSource = null;
            }

            return errorMessage;
        }

        protected override void DoCancel()
        {
            Log.Debug("Cancel download process");

            if(cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
            }

            if (webClient != null)
            {
                webClient.CancelAsync();
            }
        }
    }
}
