/*
 * Contract for removing one sequence's data virtual disk from a data disk directory.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
	public interface IRemoveDataVirtualDisk
	{
        void RemoveDataVirtualDisk(string dataDiskDirectoryPath, int sequenceID);
    }
}
