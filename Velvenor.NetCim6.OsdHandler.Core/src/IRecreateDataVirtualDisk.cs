/*
 * Contract for recreating a data virtual disk of a given size for one package version and
 * sequence.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
	public interface IRecreateDataVirtualDisk
	{
		void RecreateDataVirtualDisk(string dataDiskDirectoryPath, string virtualOSPackagePath, int version, int sequenceID, int size);
	}
}
