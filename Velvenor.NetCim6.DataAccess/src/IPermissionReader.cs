/*
 * Declares read access to permission profiles: a filtered, ordered and paged listing, a fetch by
 * ID, existence checks, a check for a SID, and role resolution for a user.
 */
using System.Collections.Generic;
using System.Security.Claims;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.Permission;

namespace Velvenor.NetCim6.DataAccess
{
    public interface IPermissionReader
    {
        ListResult<PermissionProfile> ListPermissionProfiles(PermissionProfileFilter filter = null, IEnumerable<OrderDefinition<PermissionProfilePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000);
        PermissionProfile GetPermissionProfile(int id);
        bool PermissionProfileExists(int id);
        bool PermissionProfilesExist(IEnumerable<int> ids, out ICollection<int> unknownPermissionProfileIDs);
        /// <summary>
        /// The role comes from a set of claims rather than from a user or profile ID, and the
        /// result is one Role value.
        /// </summary>
        Role GetRolesForUser(IEnumerable<Claim> claims);
        /// <summary>
        /// A profile ID can be given so that this profile is left out of the SID check.
        /// </summary>
        bool IsPermissionProfileWithSidExisting(string sid, int? excludedPermissionProfileID = null);
    }
}
