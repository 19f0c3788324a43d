/*
 * Contract for configuring the boot manager with a timeout passed as an int.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
    public interface IConfigureBootMgr
	{
        void ConfigureBootMgr(int timeout);
    }
}
