/*
 * Contract for recreating the BCD store on the boot volume for a firmware type.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
	public interface IRecreateBcdStore
	{
		void RecreateBcdStore(FirmwareType firmwareType, string bootVolumeRootPath);
	}
}
