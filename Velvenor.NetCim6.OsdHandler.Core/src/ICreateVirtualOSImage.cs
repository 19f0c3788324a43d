/*
 * Contract for creating a virtual OS image from a volume root, using temp and log directories.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
	public interface ICreateVirtualOSImage
	{
		void CreateVirtualOSImage(string virtualOSOSVolumeRootPath, string tempDirectoryPath, string logDirectoryPath);
	}
}
