/*
 * Contract for detaching a virtual OS disk file identified by package path, version, sequence ID
 * and file type.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
	public interface IDetachVirtualOSDiskFile
	{
		void DetachVirtualOSDiskFile(string virtualOSPackagePath, int version, int sequenceID, VirtualOSFileType virtualOSFileType);
	}
}
