/*
 * Event data raised when a download begins, carrying the collection of files involved.
 */
using System;
using System.Collections.Generic;

namespace Velvenor.NetCim6.Multicast.Client
{
    public class DownloadStartedEventArgs : EventArgs
    {
        public ICollection<DownloadFileResourceInfo> Files { get; set; }
    }
}
