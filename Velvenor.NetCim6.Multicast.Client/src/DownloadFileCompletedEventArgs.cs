/*
 * Event data for one finished file, together with the Exception reported for its download.
 */
using System;

namespace Velvenor.NetCim6.Multicast.Client
{
    public class DownloadFileCompletedEventArgs : EventArgs
    {
        public DownloadFileResourceInfo File { get; set; }
        public Exception Exception { get; set; }
    }
}
