/*
 * Contract for removing an OS setup hook from a volume, optionally mounting its registry.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
	public interface IRemoveOSSetupHook
	{
		void RemoveOSSetupHook(string osVolumeRootPath, bool mountRegistry);
	}
}
