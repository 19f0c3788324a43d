/*
 * Contract for recreating a work snapshot; the file system helper is passed in on each call.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
    public interface IRecreateWorkSnapshot
    {
        void RecreateWorkSnapshot(IFileSystemHelper fileSystemHelper, string virtualOSPackagePath, int version, int sequenceID);
    }
}
