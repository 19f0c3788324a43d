/*
 * Progress for the whole download: bytes received, total bytes expected and the percentage done.
 */
using System;

namespace Velvenor.NetCim6.Multicast.Client
{
    public class DownloadProgressChangedEventArgs : EventArgs
    {
        public long BytesReceived { get; set; }
        public int ProgressPercentage { get; set; }
        public long TotalBytesToReceive { get; set; }
    }
}
