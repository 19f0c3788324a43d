/*
 * Contract for copying boot manager files, given firmware type, boot volume root and OS volume
 * root.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
	public interface ICopyBootMgrFiles
	{
		void CopyBootMgrFiles(FirmwareType firmwareType, string bootVolumeRootPath, string osVolumeRootPath);
	}
}
