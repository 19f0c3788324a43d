/*
 * Declares validation for permission profile get, add, update and delete; get and delete take only
 * an id.
 */
using Velvenor.NetCim6.Common.Permission;

namespace Velvenor.NetCim6.Core
{
    internal interface IPermissionValidation
    {
        void ValidateGetPermissionProfile(int id);
        void ValidateAddPermissionProfile(PermissionProfileAttributes attributes);
        void ValidateUpdatePermissionProfile(int id, PermissionProfileAttributes attributes);
        void ValidateDeletePermissionProfile(int id);
    }
}
