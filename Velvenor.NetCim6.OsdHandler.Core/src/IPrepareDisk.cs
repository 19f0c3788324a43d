/*
 * Contract for preparing the disk from firmware type, native boot flag and a first available
 * partition number.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
	public interface IPrepareDisk
	{
		void PrepareDisk(FirmwareType firmwareType, bool nativeBootEnabled, int appleComputerFirstAvailablePartitionNumber);
	}
}
