/*
 * Contract that loads a VolumeConfiguration chosen by firmware type and execution context.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
	public interface ILoadVolumeConfiguration
	{
		VolumeConfiguration LoadVolumeConfiguration(FirmwareType firmwareType, ExecContext execContext);
	}
}
