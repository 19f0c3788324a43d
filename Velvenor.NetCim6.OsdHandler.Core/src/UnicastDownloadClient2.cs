/*
 * Downloads package files one at a time over HTTP using WebClient's asynchronous API, but presents
 * a blocking call. Each transfer is started with DownloadFileAsync, and the loop waits on a
 * ManualResetEvent that the completion handler sets. The shared error field carries the result
 * from that handler back to the loop, so only one transfer per instance can be in flight at a
 * time. Each file gets up to two attempts and is then checked through the base class
 * CompleteDownload, after which a completion event with a root-relative path is raised. Progress
 * events are forwarded with the same relative path.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
  using System;
  using System.Collections.Generic;
  using System.Threading;
  using System.ComponentModel;
  using System.Linq;
  using System.Net;
  using System.Reflection;
  using System.Threading.Tasks;
  using Velvenor.NetCim6.Common.HostRuntimeManagement;

  using log4net;

  internal class UnicastDownloadClient2 : DownloadClient, IDownloadClient
  {
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private const int MaxDownloadRetries = 2;

    private const int SleepInSecondsBeforeDownloadRetry = 2;

    /// <summary>
    /// Starts unsignaled, is reset before each attempt and is set by
    /// WebClientDownloadFileCompleted.
    /// </summary>
    private ManualResetEvent downloadFileCompleted;

    /// <summary>
    /// Written by the completion handler and read by Execute after the wait. Null means the last
    /// attempt succeeded.
    /// </summary>
    private Exception error;

    public UnicastDownloadClient2(string contentServerName, string packageRootPath)
      : base(contentServerName, packageRootPath)
    {
      this.downloadFileCompleted = new ManualResetEvent(false);
      this.error = null;
    }

    /// <summary>
    /// Passed as the async token so that progress events know which target file they belong to.
    /// </summary>
    private class UserState
    {
      public UserState(string fileName)
      {
        this.FileName = fileName;
      }

      public string FileName
      {
        get;
        private set;
      }
    }

    public string TransferMethod
    {
      get
      {
        return "HTTP";
      }
    }

    public event EventHandler<DownloadFileCompletedEventArgs> DownloadFileCompleted;

    public event EventHandler<DownloadFileProgressChangedEventArgs> DownloadFileProgressChanged;

    /// <summary>
    /// Runs Execute on a pool thread and blocks until it finishes. On that thread WebClient
    /// captures no SynchronizationContext, so its completion callback does not need the thread that
    /// is blocked in Wait. The list is filled inside Execute and returned after the wait.
    /// </summary>
    public IEnumerable<PackageResource> DownloadFiles(IEnumerable<PackageResource> resources)
    {
      var resourcesCompleted = new List<PackageResource>();

      var task = new Task(
        () =>
        {
          this.Execute(resources, ref resourcesCompleted);
        });

      task.Start();
      task.Wait();
      task.Dispose();

      return resourcesCompleted;
    }

    private void Execute(IEnumerable<PackageResource> resources, ref List<PackageResource> resourcesCompleted)
    {
      // Null or empty input does nothing, and the result stays empty.
      if (resources != null)
      {
        if (resources.Any())
        {
          using (var client = new WebClient())
          {
            client.DownloadFileCompleted += this.WebClientDownloadFileCompleted;
            client.DownloadProgressChanged += this.WebClientDownloadProgressChanged;
            foreach (var packageResource in resources)
            {
              var nofRetries = 0;
              var downloadCompleted = false;

              var downloadDefinition = new DownloadDefinition(packageResource, this.ContentServerName, this.PackageRootPath);
              
              var sourceAddress = new Uri("http://" + downloadDefinition.SourceFilePathAbsolute);
              var targetAddress = downloadDefinition.DestinationFilePathAbsolute;

              // Trace: nofRetries becomes 1, the try fails, and since 1 < 2 it sleeps 2 s. Then
              // nofRetries becomes 2, the try fails, there is no sleep, and the loop ends.
              while ((!downloadCompleted) && (nofRetries < MaxDownloadRetries))
              {
                nofRetries++;
                Log.DebugFormat(
                  "Downloading file '{0}' from content server '{1}' try {2} of {3}.",
                  downloadDefinition.SourceFilePathAbsolute,
                  this.ContentServerName,
                  nofRetries,
                  MaxDownloadRetries);

                // The error is cleared and the event reset before starting, so the wait returns
                // only for this attempt's completion and no stale error is read.
                this.error = null;
                this.downloadFileCompleted.Reset();
                client.DownloadFileAsync(sourceAddress, targetAddress, new UserState(targetAddress));
                this.downloadFileCompleted.WaitOne();
                downloadCompleted = (this.error == null);

                if (!downloadCompleted)
                {
                  Log.Warn("Download failed.", this.error);

                  // retry after X seconds
                  if (nofRetries < MaxDownloadRetries)
                  {
                    Thread.Sleep(SleepInSecondsBeforeDownloadRetry * 1000);
                  }
                }
              }

              if (downloadCompleted)
              {
                Log.Debug("Download successfully completed.");
                // Size and ModifiedTime must have values, since .Value is read directly.
                if (this.CompleteDownload(downloadDefinition.DestinationFilePathAbsolute, packageResource.ResourceInfo.Size.Value, packageResource.ResourceInfo.ModifiedTime.Value))
                {
                  resourcesCompleted.Add(packageResource);
                }
              }

              // Raised for each file after its attempts, with the last attempt's error. A file
              // rejected by CompleteDownload is still reported with a null error.
              var handle = this.DownloadFileCompleted;
              if (handle != null)
              {
                var relativeTargetPath = targetAddress.Replace(this.PackageRootPath.EndsWith(@"\") ? this.PackageRootPath : this.PackageRootPath + @"\", string.Empty);

                handle(this, new DownloadFileCompletedEventArgs(relativeTargetPath, this.error));
              }
            }

            // The handlers are detached before the using block disposes the client.
            client.DownloadProgressChanged -= this.WebClientDownloadProgressChanged;
            client.DownloadFileCompleted -= this.WebClientDownloadFileCompleted;
          }
        }
      }
    }

    private void WebClientDownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
    {
      var userState = e.UserState as UserState;

      var handle = this.DownloadFileProgressChanged;
      if (handle != null)
      {
        // Progress events without a UserState token are not forwarded.
        if (userState != null)
        {
          var relativeFileName = userState.FileName.Replace(this.PackageRootPath.EndsWith(@"\") ? this.PackageRootPath : this.PackageRootPath + @"\", string.Empty);
          handle(this, new DownloadFileProgressChangedEventArgs(relativeFileName, e.BytesReceived, e.TotalBytesToReceive));
        }
      }
    }

    private void WebClientDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
    {
      // The error is stored before the event is set, so Execute reads it only after the wait
      // returns.
      this.error = e.Error;

      this.downloadFileCompleted.Set();
    }
  }
}
