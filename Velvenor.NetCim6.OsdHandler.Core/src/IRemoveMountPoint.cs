/*
 * Contract for removing the mount point at the given path.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
    public interface IRemoveMountPoint
    {
        void RemoveMountPoint(string mountPointPath);
    }
}
