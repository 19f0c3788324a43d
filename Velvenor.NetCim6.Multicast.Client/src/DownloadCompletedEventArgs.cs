/*
 * Event data for the end of a download, listing completed files and missing files separately.
 */
using System;
using System.Collections.Generic;

namespace Velvenor.NetCim6.Multicast.Client
{
    public class DownloadCompletedEventArgs : EventArgs
    {
        public ICollection<DownloadFileResourceInfo> CompletedFiles { get; set; }
        public ICollection<DownloadFileResourceInfo> MissingFiles { get; set; }
    }
}
