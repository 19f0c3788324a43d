/*
 * Defines five file kinds; None, being zero, is the default value.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
	public enum VirtualOSFileType
	{
        None,
        Generalized,
        Customized,
        Work,
        Data
	}
}
