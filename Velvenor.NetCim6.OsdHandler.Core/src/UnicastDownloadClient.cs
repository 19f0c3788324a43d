/*
 * Downloads package files one at a time over HTTP with a single shared WebClient, retrying each
 * failed transfer once after a pause. DownloadFiles builds each resource's source and destination
 * from the base class settings and calls DownloadFile. It then lets CompleteDownload accept the
 * file against its expected size and modified time. DownloadFile raises DownloadFileCompleted for
 * every file, on success or failure, with a path relative to the package root.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Net;
  using System.Reflection;
  using System.Threading;

  using log4net;

  internal class UnicastDownloadClient : DownloadClient, IDownloadClient
  {
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// This is the total number of attempts per file, not extra retries: 2 means one first try and
    /// one retry.
    /// </summary>
    private const int MaxDownloadRetries = 2;

    private const int SleepInSecondsBeforeDownloadRetry = 2;

    private bool disposed;

    private WebClient webClient;

    public UnicastDownloadClient(string contentServerName, string packageRootPath)
      : base(contentServerName, packageRootPath)
    {
      this.webClient = new WebClient();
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
    /// Errors are caught per resource, so one failing file doesn't stop the rest. The result holds
    /// only files that downloaded and passed CompleteDownload. Size and ModifiedTime must have
    /// values, or .Value throws into that catch.
    /// </summary>
    public IEnumerable<PackageResource> DownloadFiles(IEnumerable<PackageResource> resources)
    {
      var successfullyDownloadedFiles = new List<PackageResource>();
      foreach (var packageResource in resources)
      {
        try
        {
          var downloadDefinition = new DownloadDefinition(packageResource, this.ContentServerName, this.PackageRootPath);
          Log.DebugFormat("Downloading file '{0}' from content server '{1}'.", downloadDefinition.SourceFilePathRelative, this.ContentServerName);
          Log.DebugFormat("Source path: {0}", downloadDefinition.SourceFilePathAbsolute);
          Log.DebugFormat("Target path: {0}", downloadDefinition.DestinationFilePathAbsolute);

          if (this.DownloadFile(downloadDefinition.SourceFilePathAbsolute, downloadDefinition.DestinationFilePathAbsolute))
          {
            if (this.CompleteDownload(downloadDefinition.DestinationFilePathAbsolute, packageResource.ResourceInfo.Size.Value, packageResource.ResourceInfo.ModifiedTime.Value))
            {
              successfullyDownloadedFiles.Add(packageResource);
            }
          }
          else
          {
            var message = string.Format("Failed to download file '{0}' from content server '{1}'.", downloadDefinition.SourceFilePathRelative, this.ContentServerName);
            Log.Warn(message);
          }
        }
        catch (Exception ex)
        {
          Log.Error("Unexpected exception while downloading file.", ex);
        }
      }

      return successfullyDownloadedFiles;
    }

    /// <summary>
    /// Repeat calls return early. The WebClient is disposed only when disposing is true.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (this.disposed)
      {
        return;
      }

      if (disposing)
      {
        if (this.webClient != null)
        {
          this.webClient.Dispose();
        }
      }

      this.disposed = true;

      base.Dispose(disposing);
    }

    /// <summary>
    /// Returns true once any attempt succeeds. Trace with 2 attempts: try 1 fails and 1 &lt; 2, so
    /// it sleeps 2 s. Try 2 fails and 2 &lt; 2 is false, so there is no sleep, and the loop ends
    /// with the last exception kept in error.
    /// </summary>
    private bool DownloadFile(string sourcePath, string targetPath)
    {
      bool success = false;
      int nofRetries = 0;

      var sourceAddress = new Uri("http://" + sourcePath);
      Exception error = null;
      while ((!success) && (nofRetries < MaxDownloadRetries))
      {
        Log.DebugFormat("Try {0} of {1}.", nofRetries + 1, MaxDownloadRetries);
        try
        {
          this.webClient.DownloadFile(sourceAddress, targetPath);
          success = true;
          error = null;
        }
        catch (Exception ex)
        {
          error = ex;
          Log.Warn("Failed to download file.", ex);

          // retry after X seconds, if not last attempt
          if (nofRetries + 1 < MaxDownloadRetries)
          {
            Log.DebugFormat("Waiting {0} seconds before retrying download.", SleepInSecondsBeforeDownloadRetry);
            Thread.Sleep(SleepInSecondsBeforeDownloadRetry * 1000);
          }
        }

        nofRetries++;
      }

      // The completion event is raised after the last attempt either way, with null on success and
      // the last caught exception on failure.
      if (success)
      {
        this.OnDownloadFileCompleted(targetPath, null);
      }
      else
      {
        this.OnDownloadFileCompleted(targetPath, error);
      }

      return success;
    }

    private void OnDownloadFileCompleted(string targetPath, Exception exception)
    {
      // Example: root C:\Pkg and target C:\Pkg\A\f.bin give A\f.bin. Every occurrence of the root
      // prefix is removed.
      var relativeTargetPath = targetPath.Replace(this.PackageRootPath.EndsWith(@"\") ? this.PackageRootPath : this.PackageRootPath + @"\", string.Empty);

      var eh = this.DownloadFileCompleted;
      if (eh != null)
      {
        var eventArgs = new DownloadFileCompletedEventArgs(relativeTargetPath, exception);
        eh(this, eventArgs);
      }
    }
  }
}
