/*
 * Contract for creating a Windows boot entry, either for a virtual OS disk file identified by
 * package version, version, sequence ID and file type, or for an OS volume root.
 */
using Velvenor.NetCim6.Common;
namespace Velvenor.NetCim6.OsdHandler.Core
{
	public interface ICreateBootEntryWindows
	{
		void CreateBootEntryWindows(FirmwareType firmwareType, string virtualOSPackageVersion, int version, int sequenceID, VirtualOSFileType virtualOSFileType, string name, OSVersion osVersion, bool isDefault);

		void CreateBootEntryWindows(FirmwareType firmwareType, string osVolumeRootPath, string name, OSVersion osVersion, bool isDefault);
	}
}
