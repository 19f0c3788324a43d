/*
 * Contract for attaching a virtual OS disk file and returning a string; one overload also takes a
 * sequence ID.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{    
	public interface IAttachVirtualOSDiskFile
	{		
		string AttachVirtualOSDiskFile(string virtualOSPackageVersion, int version, VirtualOSFileType virtualOSFileType, bool isReadonly);        
        string AttachVirtualOSDiskFile(string virtualOSPackageVersion, int version, int sequenceID, VirtualOSFileType virtualOSFileType, bool isReadonly);
	}
}
