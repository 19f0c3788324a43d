/*
 * Per-file progress report giving bytes received so far, total bytes expected and a percentage for
 * the named file.
 */
namespace Velvenor.NetCim6.Multicast.Client
{
    public class DownloadFileProgressChangedEventArgs
    {
        public DownloadFileResourceInfo File { get; set; }
        public long BytesReceived { get; set; }
        public long TotalBytesToReceive { get; set; }
        public int ProgressPercentage { get; set; }
    }
}
