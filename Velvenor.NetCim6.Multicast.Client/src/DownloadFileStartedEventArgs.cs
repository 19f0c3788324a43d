/*
 * Event data announcing that the download of a single file has begun.
 */
using System;

namespace Velvenor.NetCim6.Multicast.Client
{
    public class DownloadFileStartedEventArgs : EventArgs
    {
        public DownloadFileResourceInfo File { get; set; }
    }
}
