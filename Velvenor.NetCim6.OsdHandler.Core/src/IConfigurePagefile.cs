/*
 * Contract for configuring the pagefile of the OS under the given volume root.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
    public interface IConfigurePagefile
	{
        void ConfigurePagefile(string osVolumeRootPath);
    }
}
