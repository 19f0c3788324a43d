/*
 * Defines the event data raised while package files download: a completion event and a byte
 * progress event for each file, and an overall percentage with the transfer method and speed. Each
 * object is filled once through its constructor, since the properties have private setters.
 */
using System;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// FileName is the package-relative path "PackageID\Path"; Exception is null on success.
    /// </summary>
    public class DownloadFileCompletedEventArgs : EventArgs
    {
        public DownloadFileCompletedEventArgs(string fileName, Exception exception)
        {
            FileName = fileName;
            Exception = exception;
        }

        public string FileName { get; private set; }

        public Exception Exception { get; private set; }
    }

    public class DownloadFileProgressChangedEventArgs : EventArgs
    {
        public DownloadFileProgressChangedEventArgs(string fileName, long bytesReceived, long totalBytesToReceive)
        {
            FileName = fileName;
            BytesReceived = bytesReceived;
            TotalBytesToReceive = totalBytesToReceive;
        }

        public string FileName { get; private set; }

        /// <summary>
        /// DownloadPackageTask passes this count, keyed by file name, on to its progress manager.
        /// </summary>
        public long BytesReceived { get; private set; }

        public long TotalBytesToReceive { get; private set; }
    }

    /// <summary>
    /// Progress over all files of a download, in percent.
    /// </summary>
    public class DownloadProgressChangedEventArgs : EventArgs
    {
        public DownloadProgressChangedEventArgs(int progress, string transferMethod, long bytesPerSecond)
        {
            Progress = progress;
            TransferMethod = transferMethod;
            BytesPerSecond = bytesPerSecond;
        }

        public int Progress { get; private set; }

        /// <summary>
        /// DownloadPackageTask forwards TransferMethod and BytesPerSecond as the extended values of
        /// its step 2 progress.
        /// </summary>
        public string TransferMethod { get; private set; }

        public long BytesPerSecond { get; private set; }
    }
}
