/*
 * Creates a new PermissionDataAccess or OpenRuntimePermissionReader on every call, so callers work
 * only through IPermissionDataAccess and IRuntimePermissionReader.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public class PermissionDataAccessFactory
    {
        public static IPermissionDataAccess CreatePermissionDataAccess()
        {
            return new PermissionDataAccess();
        }

        public static IRuntimePermissionReader CreateOpenRuntimePermissionReader()
        {
            return new OpenRuntimePermissionReader();
        }
    }
}
