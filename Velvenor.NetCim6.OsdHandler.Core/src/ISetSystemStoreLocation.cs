/*
 * Contract for setting the system store location on the boot volume for a firmware type.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
	public interface ISetSystemStoreLocation
	{
		void SetSystemStoreLocation(FirmwareType firmwareType, string bootVolumeRootPath);
	}
}
