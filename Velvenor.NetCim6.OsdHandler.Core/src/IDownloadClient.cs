/*
 * Internal disposable contract for a download client: it names its transfer method, downloads
 * package resources and returns resources, and reports each file's completion and progress through
 * events.
 */
using System;
using System.Collections.Generic;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    internal interface IDownloadClient : IDisposable
    {
        string TransferMethod { get; }

        IEnumerable<PackageResource> DownloadFiles(IEnumerable<PackageResource> resources);

        event EventHandler<DownloadFileCompletedEventArgs> DownloadFileCompleted;

        event EventHandler<DownloadFileProgressChangedEventArgs> DownloadFileProgressChanged;
    }
}
