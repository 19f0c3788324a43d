/*
 * Contract for copying binaries; its only input is a bin directory path.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
	public interface ICopyBinaries
	{
		void CopyBinaries(string binDirectoryPath);
	}
}
