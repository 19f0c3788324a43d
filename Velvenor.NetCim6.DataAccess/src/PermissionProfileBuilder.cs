/*
 * Converts permission profiles between database rows and the Common.Permission model, including
 * the host-group permission rows a profile owns. Reading copies a row's fields and projects its
 * host-group permission rows to their IDs. Writing builds a new row with one HostGroupPermission
 * child per requested ID.
 */
using System.Collections.Generic;
using System.Linq;
using Velvenor.NetCim6.Common.Permission;
using PermissionProfile = Velvenor.NetCim6.Entities.PermissionProfile;
using HostGroupPermission = Velvenor.NetCim6.Entities.HostGroupPermission;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    ///  Builds domain entities from db entities and db entities from domain entities.
    /// </summary>
    internal static class PermissionProfileBuilder
    {
        #region public members
        public static Common.Permission.PermissionProfile CreatePermissionProfile(PermissionProfile entity)
        {
            // Roles is cast from the stored integer to the Role enum. HostGroupIDs is a deferred
            // Select over the entity's navigation collection, so it is evaluated each time it is
            // enumerated rather than copied here.
            var permissionProfile = new Common.Permission.PermissionProfile
            {
                SID = entity.SID,
                Roles = (Common.Permission.Role)entity.Roles,
                HostGroupIDs = entity.HostGroupPermission.Select(x => x.HostGroupID),
                HasAccessToAllHostGroups = entity.HasAccessToAllHostGroups,
                ID = entity.ID,
                CreationTime = entity.CreationTime
            };
            
            return permissionProfile;
        }

        public static PermissionProfile CreatePermissionProfileEntity(IPermissionProfileAttributes attributes)
        {
            // The SID is stored upper-cased, so profiles created here read back with an upper-case
            // SID. Roles becomes its integer value, the creation time is stamped as UTC now, and
            // ID is not set.
            var permissionProfile = new PermissionProfile
            {
                SID = attributes.SID.ToUpper(),
                Roles = (int)attributes.Roles,
                HostGroupPermission = CreateHostGroupPermissions(attributes.HostGroupIDs),
                HasAccessToAllHostGroups = attributes.HasAccessToAllHostGroups,
                CreationTime = System.DateTime.UtcNow
            };
            
            return permissionProfile;
        }

        public static HostGroupPermission CreateHostGroupPermissionEntity(int hostGroupID)
        {
            // Only the host group ID is filled in, and the owning profile is linked through the
            // collection it is placed in.
            var hostGroupPermission = new HostGroupPermission
            {
                HostGroupID = hostGroupID
            };

            return hostGroupPermission;
        }
        #endregion

        #region utils

        private static ICollection<HostGroupPermission> CreateHostGroupPermissions(IEnumerable<int> hostGroupIDs)
        {
            // One child row is created per ID, with duplicates kept. The rows are materialized
            // into a list so the navigation collection holds fixed entities.
            return hostGroupIDs.Select(id => CreateHostGroupPermissionEntity(id)).ToList();
        }
        #endregion
    }
}
