/*
 * Firmware kinds used in booting, with Legacy as the zero default.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
	public enum FirmwareType
	{
		Legacy = 0,
        Uefi = 1
	}
}
