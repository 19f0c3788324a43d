/*
 * Contract for applying a driver collection package to an OS volume, given sequence, log and temp
 * inputs.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
	public interface IApplyDrivers
	{
		void ApplyDrivers(string driverCollectionPackagePath, string osVolumeRootPath, int osdSequenceID, string netCimLogPath, string netCimTempPath);
	}
}
