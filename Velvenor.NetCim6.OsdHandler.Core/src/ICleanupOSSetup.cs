/*
 * Contract for a parameterless OS setup cleanup step; all its inputs come from the implementation.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
	public interface ICleanupOSSetup
	{
		void CleanupOSSetup();
	}
}
