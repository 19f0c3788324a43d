/*
 * Contract for creating a customized snapshot of a virtual OS package for one version and
 * sequence.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
    public interface ICreateCustomizedSnapshot
    {
        void CreateCustomizedSnapshot(string virtualOSPackagePath, int version, int sequenceID);

    }
}
