/*
 * Contract for a disposable client that downloads a collection of files and reports on the run
 * through events. These cover the start and completion of the whole batch and of each file,
 * progress at both levels, and log messages. Handlers attached after DownloadFiles is called can
 * miss events raised before they were attached.
 */
using System;
using System.Collections.Generic;

namespace Velvenor.NetCim6.Multicast.Client
{
    public interface IMulticastProviderClient : IDisposable
    {
        void DownloadFiles(ICollection<DownloadFileResourceInfo> files);
        event EventHandler<DownloadStartedEventArgs> DownloadStarted;
        event EventHandler<DownloadCompletedEventArgs> DownloadCompleted;
        event EventHandler<DownloadFileStartedEventArgs> DownloadFileStarted;
        event EventHandler<DownloadFileCompletedEventArgs> DownloadFileCompleted;
        event EventHandler<LogEventArgs> LogMessageReceived;
        event EventHandler<DownloadFileProgressChangedEventArgs> DownloadFileProgressChanged;
        event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;
    }
}
