/*
 * Contract for applying a virtual OS image, given NetCim volume, temp, log and directory paths.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
	public interface IApplyVirtualOSImage
	{
		void ApplyVirtualOSImage(string netCimVolumeRootPath, string tempDirectoryPath, string logDirectoryPath, string netCimDirectoryPath);
	}
}
