namespace Velvenor.NetCim6.OsdHandler.Core
{
	public enum VirtualOSFileType
	{
        Base,
        Generalized,
        Customized,
        Work,
        Data
	}
}
