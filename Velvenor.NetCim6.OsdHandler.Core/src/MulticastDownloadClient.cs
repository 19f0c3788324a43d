/*
 * Downloads package files from a content server over multicast by handing a file list to a
 * multicast provider client and blocking until it reports overall completion. The constructor
 * wires the provider's events to local handlers. Log and start events go to log4net, per-file
 * progress and completion are re-raised with paths relative to the package root, and the overall
 * completion event ends the wait. DownloadFiles adds its own per-call completion handler, which
 * matches each finished file back to its package resource, finalizes it through the base class
 * CompleteDownload and collects only the files that pass.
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

  using Velvenor.NetCim6.Multicast.Client;

  internal class MulticastDownloadClient : DownloadClient, IDownloadClient
  {
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private IMulticastProviderClient multicastClient;

    private bool disposed;

    /// <summary>
    /// Set by DownloadFiles before starting and cleared by DownloadCompleted. It is volatile so the
    /// polling loop sees the write made on whichever thread raises that event.
    /// </summary>
    private volatile bool isDownloading;

    public MulticastDownloadClient(string contentServerName, string packageRootPath, int serverCommandPort, int timeout, int retransmissionLimit, LogLevel logLevel)
      : base(contentServerName, packageRootPath)
    {
      // IPAddress.Any is passed as the local address. The handlers are attached once here and stay
      // attached for the client's lifetime.
      this.multicastClient = new MulticastProviderClient(contentServerName, serverCommandPort, IPAddress.Any, timeout, retransmissionLimit, logLevel);
      this.multicastClient.LogMessageReceived += this.LogMessageReceived;
      this.multicastClient.DownloadStarted += this.DownloadStarted;
      this.multicastClient.DownloadFileStarted += this.DownloadFileStarted;
      this.multicastClient.DownloadFileCompleted += this.OnDownloadFileCompleted;
      this.multicastClient.DownloadCompleted += this.DownloadCompleted;
      this.multicastClient.DownloadFileProgressChanged += this.OnDownloadFileProgressChanged;
    }

    public string TransferMethod
    {
      get
      {
        return "Multicast";
      }
    }

    public event EventHandler<DownloadFileCompletedEventArgs> DownloadFileCompleted;

    public event EventHandler<DownloadFileProgressChangedEventArgs> DownloadFileProgressChanged;

    public IEnumerable<PackageResource> DownloadFiles(IEnumerable<PackageResource> resources)
    {
      var successfullyDownloadedFiles = new List<PackageResource>();
      EventHandler<Multicast.Client.DownloadFileCompletedEventArgs> onDownloadFileCompleted = null;
      try
      {
        var toDownload = resources.Select(x => new Tuple<PackageResource, DownloadDefinition>(x, this.GetDownloadDefinition(x)));
        var files = toDownload.Select(x => GetDownloadFileResourceInfo(x.Item2)).ToList();

        onDownloadFileCompleted = delegate(object sender, Multicast.Client.DownloadFileCompletedEventArgs args)
          {
            if (args.Exception == null)
            {
              Log.DebugFormat("Download of file '{0}' succeeded.", args.File.SourceRelativeFilePath);
              // The finished file is matched on its absolute destination path, ignoring case. If
              // two resources share a destination, the first match wins.
              var packageResource =
                toDownload.Where(x => x.Item2.DestinationFilePathAbsolute.Equals(args.File.DestinationAbsoluteFilePath, StringComparison.InvariantCultureIgnoreCase))
                  .Select(x => x.Item1)
                  .FirstOrDefault();

              if (packageResource != null)
              {
                // The resource counts as downloaded only if CompleteDownload accepts the file
                // against the expected size and modified time. Size and ModifiedTime must have
                // values, since .Value is read unconditionally.
                if (this.CompleteDownload(args.File.DestinationAbsoluteFilePath, packageResource.ResourceInfo.Size.Value, packageResource.ResourceInfo.ModifiedTime.Value))
                {
                  successfullyDownloadedFiles.Add(packageResource);
                }
              }
              else
              {
                Log.WarnFormat("File '{0}' was downloaded but could not be completed.", args.File.SourceRelativeFilePath);
              }
            }
            else
            {
              Log.Warn(string.Format("Download of file '{0}' failed.", args.File.SourceRelativeFilePath), args.Exception);
            }
          };
        // This handler is subscribed for this call only and removed in finally, so repeated calls
        // don't stack handlers. The constructor's completion handler keeps running alongside it.
        this.multicastClient.DownloadFileCompleted += onDownloadFileCompleted;

        this.isDownloading = true;
        this.multicastClient.DownloadFiles(files);
        // Polls every 10 ms until DownloadCompleted clears the flag. The wait ends only when that
        // event fires or an exception is thrown.
        while (this.isDownloading)
        {
          Thread.Sleep(10);
        }
      }
      catch (Exception ex)
      {
        // Exceptions are logged and not rethrown, so the caller gets whatever files had been
        // completed up to that point.
        Log.Error("Unexpected exception while downloading file.", ex);
      }
      finally
      {
        this.multicastClient.DownloadFileCompleted -= onDownloadFileCompleted;
      }
      return successfullyDownloadedFiles;
    }

    /// <summary>
    /// Repeat calls return early. The provider client is disposed only when disposing is true.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (this.disposed)
      {
        return;
      }

      if (disposing)
      {
        if (this.multicastClient != null)
        {
          this.multicastClient.Dispose();
        }
      }
      
      this.disposed = true;

      base.Dispose(disposing);
    }

    private static DownloadFileResourceInfo GetDownloadFileResourceInfo(DownloadDefinition definition)
    {
      return new DownloadFileResourceInfo
               {
                 SourceRelativeFilePath = definition.SourceFilePathRelative,
                 DestinationAbsoluteFilePath = definition.DestinationFilePathAbsolute
               };
    }

    private DownloadDefinition GetDownloadDefinition(PackageResource resource)
    {
      return new DownloadDefinition(resource, this.ContentServerName, this.PackageRootPath);
    }

    /// <summary>
    /// Levels without a case here are dropped rather than logged.
    /// </summary>
    private void LogMessageReceived(object sender, LogEventArgs args)
    {
      switch (args.Level)
      {
        case LogLevel.Error:
          Log.Error(args.Message);
          break;
        case LogLevel.Fatal:
          Log.Fatal(args.Message);
          break;
        case LogLevel.Info:
          Log.Info(args.Message);
          break;
        case LogLevel.Warning:
          Log.Warn(args.Message);
          break;
      }
    }
    private void DownloadStarted(object sender, DownloadStartedEventArgs e)
    {
      Log.InfoFormat("Download of {0} files started.", e.Files.Count);
    }

    private void DownloadFileStarted(object sender, DownloadFileStartedEventArgs e)
    {
      Log.DebugFormat("Download of file '{0}' started.", e.File.SourceRelativeFilePath);
    }

    private void OnDownloadFileProgressChanged(object sender, Multicast.Client.DownloadFileProgressChangedEventArgs e)
    {
      var eh = this.DownloadFileProgressChanged;
      if (eh != null)
      {
        // The package root, with a backslash appended if missing, is removed from the destination
        // path. Example: root C:\Pkg and destination C:\Pkg\A\f.bin give A\f.bin. Replace removes
        // every occurrence of the root, not just a leading one.
        var newEventArgs = new Core.DownloadFileProgressChangedEventArgs(
          e.File.DestinationAbsoluteFilePath.Replace(this.PackageRootPath.EndsWith(@"\") ? this.PackageRootPath : this.PackageRootPath + @"\", string.Empty),
          e.BytesReceived,
          e.TotalBytesToReceive);
        eh(this, newEventArgs);
      }
    }

    /// <summary>
    /// Forwards every per-file completion, whether it failed or not, with the provider's exception
    /// (null on success) and the same root-relative path used for progress events.
    /// </summary>
    private void OnDownloadFileCompleted(object sender, Multicast.Client.DownloadFileCompletedEventArgs e)
    {
      var eh = this.DownloadFileCompleted;
      if (eh != null)
      {
        var newEventArgs = new Core.DownloadFileCompletedEventArgs(
          e.File.DestinationAbsoluteFilePath.Replace(this.PackageRootPath.EndsWith(@"\") ? this.PackageRootPath : this.PackageRootPath + @"\", string.Empty), e.Exception);
        eh(this, newEventArgs);
      }
    }

    private void DownloadCompleted(object sender, Multicast.Client.DownloadCompletedEventArgs e)
    {
      // Clearing the flag ends the polling loop in DownloadFiles. The counts come straight from
      // the provider's lists.
      this.isDownloading = false;
      Log.InfoFormat("Download of files completed. Completed: {0}, Missing: {1}", e.CompletedFiles.Count, e.MissingFiles.Count);
    }
  }
}
