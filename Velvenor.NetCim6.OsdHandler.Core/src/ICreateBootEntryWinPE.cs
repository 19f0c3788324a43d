/*
 * Contract for creating a WinPE boot entry from a boot image package path, optionally made the
 * default.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
	public interface ICreateBootEntryWinPE
	{
		void CreateBootEntryWinPE(string bootImagePackageRealPath, FirmwareType firmwareType, bool isDefault);
	}
}
