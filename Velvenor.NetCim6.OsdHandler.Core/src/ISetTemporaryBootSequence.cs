/*
 * Contract for setting a temporary boot sequence identified only by its name.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
	public interface ISetTemporaryBootSequence
	{
		void SetTemporaryBootSequence(string sequenceName);
	}
}
