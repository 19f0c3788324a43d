/*
 * Contract for configuring OS setup scripts on the volume at the given root path.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
	public interface IConfigureOSSetupScripts
	{
		void ConfigureOSSetupScripts(string osVolumeRootPath);
	}
}
