/*
 * Contract for removing snapshots of a virtual OS package for one version and sequence.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
    public interface IRemoveSnapshots
    {
        void RemoveSnapshots(string virtualOSPackagePath, int version, int sequenceID);        
    }
}
