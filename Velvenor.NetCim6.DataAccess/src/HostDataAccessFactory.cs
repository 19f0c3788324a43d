/*
 * Hands out an IHostDataAccess backed by HostDataAccess, passing the permission reader to its
 * constructor.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public class HostDataAccessFactory
    {
        public static IHostDataAccess CreateHostDataAccess(IRuntimePermissionReader permissionReader)
        {
            return new HostDataAccess(permissionReader);
        }
    }
}
