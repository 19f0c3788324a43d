/*
 * Contract for creating a NetCim mount point from a virtual OS volume root and a NetCim volume
 * root.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
    public interface ICreateNetCimMountPoint
    {
        void CreateNetCimMountPoint(string virtualOSOSVolumeRootPath, string netCimVolumeRootPath);
    }
}
