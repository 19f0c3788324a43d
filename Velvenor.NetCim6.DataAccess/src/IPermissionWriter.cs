/*
 * Declares write access to permission profiles: add one from an attribute set and get an int ID,
 * update by ID with a boolean result, and delete by ID.
 */
using Velvenor.NetCim6.Common.Permission;

namespace Velvenor.NetCim6.DataAccess
{
    public interface IPermissionWriter
    {
        int AddPermissionProfile(IPermissionProfileAttributes attributes);
        bool UpdatePermissionProfile(int id, IPermissionProfileAttributes attributes);
        void DeletePermissionProfile(int id);
    }
}
