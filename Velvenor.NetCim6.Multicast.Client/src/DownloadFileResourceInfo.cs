/*
 * Pairs a relative source file path with an absolute destination file path.
 */
namespace Velvenor.NetCim6.Multicast.Client
{
    public class DownloadFileResourceInfo
    {
        public string DestinationAbsoluteFilePath { get; set; }
        public string SourceRelativeFilePath { get; set; }
    }
}
