/*
 * Hands out a new instance of the internal package distribution data access on each call.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public class PackageDistributionDataAccessFactory
    {
        public static IPackageDistributionDataAccess CreatePackageDistributionDataAccess()
        {
            return new PackageDistributionDataAccess();
        }
    }
}
