/*
 * Reads and writes permission profiles and their host group permissions through the Entity
 * Framework context, and answers runtime permission questions from a caller's claims. Each public
 * method works in a context it opens itself or through a helper that opens one, so nothing is
 * shared between calls. Failures are wrapped in NetCimDataAccessException, mostly after being
 * logged. Methods that rethrow that type unchanged let an already specific error, such as a
 * missing profile, pass through. Write methods stage every change and commit it with a single
 * SaveChanges, so a profile and its host group rows are saved together.
 */
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.Permission;
using Velvenor.NetCim6.Entities;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using System.Security.Claims;
using log4net;
using PermissionProfile = Velvenor.NetCim6.Common.Permission.PermissionProfile;

namespace Velvenor.NetCim6.DataAccess
{
    partial class PermissionDataAccess : IPermissionDataAccess
    {
        /// <summary>
        /// One logger for the class, named after the declaring type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region IPermissionReader

        /// <summary>
        /// Returns one page of profiles plus two counts: the number matching the filter and the
        /// number of all profiles. With no filter conditions, both counts are the same.
        /// </summary>
        public ListResult<PermissionProfile> ListPermissionProfiles(PermissionProfileFilter filter = null,
                                                                    IEnumerable<OrderDefinition<PermissionProfilePropertyName>> orderDefinitions = null,
                                                                    int skip = 0, int take = 1000)
        {
            Log.Debug("List permission profiles.");

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    IQueryable<Velvenor.NetCim6.Entities.PermissionProfile> result = null;

                    // Build filter condition string
                    var conditions = PermissionProfileListingHelper.Instance.CreateConditionString(filter);

                    // Build ordering string
                    var orderings = PermissionProfileListingHelper.Instance.CreateOrderingString(orderDefinitions);

                    List<PermissionProfile> permissionProfiles;
                    int numTotal;
                    int numFiltered;

                    // A non-empty condition string means some filter is active. The query is then
                    // split in two so that a host group filter only narrows profiles that lack
                    // all-host-group access.
                    if (!string.IsNullOrEmpty(conditions))
                    {
                        // This clears HostGroupID on the caller's own filter object before the
                        // second condition string is built, and the change is still visible to the
                        // caller after the method returns.
                        filter.HostGroupID = null;
                        var conditionsNoHostGroupFilter = PermissionProfileListingHelper.Instance.CreateConditionString(filter);

                        IQueryable<Velvenor.NetCim6.Entities.PermissionProfile> profiles1;

                        // Permission profiles with access to all host groups
                        if (!string.IsNullOrEmpty(conditionsNoHostGroupFilter))
                        {
                            // Profiles with access to all host groups match any host group. Only
                            // the remaining filter conditions apply to them, without the join to
                            // HostGroupPermission.
                            profiles1 = context.PermissionProfile
                                .Where(profile => profile.HasAccessToAllHostGroups)
                                .Where(conditionsNoHostGroupFilter)
                                .Distinct();
                        }
                        else
                        {
                            // No conditions are left once the host group filter is removed, so
                            // every all-host-group profile is included.
                            profiles1 = context.PermissionProfile
                                .Where(profile => profile.HasAccessToAllHostGroups);
                        }

                        // Permission profiles without access to all host groups
                        var profiles2 = context.PermissionProfile
                            .Where(profile => !profile.HasAccessToAllHostGroups)
                            .Join(
                                context.HostGroupPermission,
                                profile => profile.ID,
                                hostGroupPermission => hostGroupPermission.PermissionProfileID,
                                (profile, hostGroupPermission) =>
                                    new
                                    {
                                        Profile = profile,
                                        HostGroupPermission = hostGroupPermission,
                                    })
                            .Where(conditions)
                            .Select(x => x.Profile)
                            .Distinct();

                        // Union merges both sets without duplicates, and the ordering is applied
                        // to the combined query so that paging covers both sets. For example, a
                        // filter on host group 4 returns every all-access profile plus the
                        // profiles holding a permission row for group 4.
                        result = profiles2
                            .Union(profiles1)
                            .OrderBy(orderings);

                        // The total ignores the filter and counts every profile in the table.
                        numTotal = context.PermissionProfile.Count();
                        numFiltered = result.Count();
                    }
                    else
                    {
                        // Without conditions, the whole table is only ordered, so the filtered
                        // count equals the total.
                        result = context.PermissionProfile.OrderBy(orderings);

                        numFiltered = result.Count();
                        numTotal = numFiltered;
                    }

                    // Paging is applied before the first ToList, so only the requested rows are
                    // loaded. The builder then maps the entities in memory. With skip 0 and take
                    // 1000, at most 1000 profiles come back.
                    permissionProfiles = result.Skip(skip).Take(take)
                        .ToList()
                        .Select(x => PermissionProfileBuilder.CreatePermissionProfile(x))
                        .ToList();

                    Log.DebugFormat("{0} permission profiles listed.", permissionProfiles.Count);

                    return new ListResult<PermissionProfile>()
                           {
                               Items = permissionProfiles,
                               NumItemsFiltered = numFiltered,
                               NumItemsTotal = numTotal
                           };
                }
            }
            catch (Exception exception)
            {
                Log.Error("Error while reading permission profiles.", exception);
                // All failures during listing are logged and wrapped, including ones raised by the
                // listing helper.
                throw new NetCimDataAccessException("Error while reading permission profiles.", exception);
            }
        }

        /// <summary>
        /// Loads a profile by ID and maps it. A missing ID surfaces as the
        /// NetCimDataAccessException raised by GetPermissionProfileEntity.
        /// </summary>
        public PermissionProfile GetPermissionProfile(int id)
        {
            Log.Debug("Get permission profile.");

            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    var profileEntity = GetPermissionProfileEntity(id, context);

                    return PermissionProfileBuilder.CreatePermissionProfile(profileEntity);
                }
            }
            catch (NetCimDataAccessException)
            {
                // Lets the already logged not-found exception through without wrapping it a second
                // time.
                throw;
            }
            catch (Exception exception)
            {
                Log.Error("Error while reading permission profile.", exception);
                throw new NetCimDataAccessException("Error while reading permission profile.", exception);
            }
        }

        #endregion

        #region IPermissionWriter

        /// <summary>
        /// Inserts a new profile built from the attributes and returns its ID. Host group
        /// permission rows come only from what the builder puts on the entity.
        /// </summary>
        public int AddPermissionProfile(IPermissionProfileAttributes attributes)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            Log.DebugFormat("Add new permission profile. SID: '{0}'", attributes.SID);

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    Velvenor.NetCim6.Entities.PermissionProfile entity = PermissionProfileBuilder.CreatePermissionProfileEntity(attributes);
                    context.PermissionProfile.Add(entity);

                    context.SaveChanges();

                    Log.DebugFormat("Permission profile added. ID: '{0}', SID: '{1}'", entity.ID, entity.SID);

                    // The ID is read after SaveChanges so that it belongs to the saved row.
                    return entity.ID;
                }
            }
            catch (Exception exception)
            {
                Log.Error("Error while adding permission profile.", exception);
                throw new NetCimDataAccessException("Error while adding permission profile.", exception);
            }
        }

        /// <summary>
        /// Overwrites SID, all-host-groups flag and roles, then reconciles host group rows, all in
        /// one save. It returns false when SaveChanges writes nothing, for example when all values
        /// and host groups are unchanged.
        /// </summary>
        public bool UpdatePermissionProfile(int id, IPermissionProfileAttributes attributes)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            Log.DebugFormat("Update permission profile. SID: '{0}'", attributes.SID);

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    Velvenor.NetCim6.Entities.PermissionProfile entity = GetPermissionProfileEntity(id, context);

                    // The SID is stored upper-cased. Calling ToUpper means a null SID in the
                    // attributes fails here and gets wrapped below.
                    entity.SID = attributes.SID.ToUpper();
                    entity.HasAccessToAllHostGroups = attributes.HasAccessToAllHostGroups;
                    entity.Roles = (int)attributes.Roles;

                    // Host group changes are only staged at this point; they are committed by the
                    // SaveChanges that follows.
                    UpdateHostGroupPermissions(id, attributes.HostGroupIDs, context);

                    return context.SaveChanges() > 0;
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception exception)
            {
                Log.Error("Error while update of permission profile.", exception);
                throw new NetCimDataAccessException("Error while update of permission profile.", exception);
            }
        }

        /// <summary>
        /// Deletes a profile together with all of its host group permission rows in one save.
        /// </summary>
        public void DeletePermissionProfile(int id)
        {
            Log.DebugFormat("Delete permission profile with id '{0}'.", id);

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    Velvenor.NetCim6.Entities.PermissionProfile entity = GetPermissionProfileEntity(id, context);

                    // An empty keep-list makes every host group permission of this profile
                    // removable, so they go in the same save as the profile.
                    RemoveHostGroupPermissions(entity.ID, new int[0], context);
                    context.PermissionProfile.Remove(entity);

                    context.SaveChanges();

                    Log.DebugFormat("Permission profile with sid '{0}' was deleted", entity.SID);
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception exception)
            {
                Log.Error("Error while deleting permission profile.", exception);
                throw new NetCimDataAccessException("Error while deleting permission profile.", exception);
            }
        }

        #endregion

        #region IRuntimePermissionReader

        /// <summary>
        /// True only when exactly one profile matches the given ID.
        /// </summary>
        public bool PermissionProfileExists(int id)
        {
            Log.DebugFormat("Check if permission profile with id '{0}' exists.", id);

            var result = GetExistingIDs(new [] { id }).Count() == 1;

            Log.DebugFormat("Permission profile with id '{0}' {1}.", id, (result ? "exists" : "does not exist"));

            return result;
        }

        public bool PermissionProfilesExist(IEnumerable<int> ids, out ICollection<int> unknownPermissionProfileIDs)
        {
            // Duplicates are removed first so the count comparison is meaningful. For example, {5,
            // 5, 7} becomes {5, 7}; if only 5 exists, the counts are 1 and 2, and the unknown IDs
            // are {7}.
            ids = ids.Distinct();

            bool result;

            var existingIDs = GetExistingIDs(ids);
            // An empty input gives 0 == 0, so the result is true with an empty unknown list.
            if (existingIDs.Count == ids.Count())
            {
                Log.Debug("All permission profiles are existing.");

                result = true;
                unknownPermissionProfileIDs = new List<int>();
            }
            else
            {
                Log.Debug("Not all permission profiles are existing.");

                result = false;
                unknownPermissionProfileIDs = ids.Except(existingIDs).ToList();
            }

            return result;
        }

        /// <summary>
        /// Collects the primary and group SIDs from the claims and combines the roles of every
        /// profile whose SID matches one of them.
        /// </summary>
        public Role GetRolesForUser(IEnumerable<Claim> claims)
        {
            if (claims == null)
            {
                throw new ArgumentNullException("claims");
            }

            var sids = GetSids(claims);

            Log.DebugFormat("SIDs for current user: {0}", String.Join(", ", sids));

            var roles = GetRolesBySids(sids);

            Log.DebugFormat("Roles: {0}", roles.ToString());

            return roles;
        }

        /// <summary>
        /// Checks whether another profile already uses the SID, ignoring case. Pass the edited
        /// profile's ID as excludedPermissionProfileID so its own SID does not count as a clash.
        /// </summary>
        public bool IsPermissionProfileWithSidExisting(string sid, int? excludedPermissionProfileID = null)
        {
            if (sid == null)
            {
                throw new ArgumentNullException("sid");
            }

            if (sid.Equals(String.Empty))
            {
                throw new ArgumentException("SID cannot be empty.", "sid");
            }

            Log.DebugFormat("Validate uniqueness of sid '{0}'.", sid);

            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    var result = context.PermissionProfile
                                 .Where(profile => (profile.ID != excludedPermissionProfileID) &&
                                                   profile.SID.Equals(sid, StringComparison.InvariantCultureIgnoreCase))
                                 .Any();

                    Log.DebugFormat("Permission profile with sid '{0}' does {1} exist.", sid, (result ? "already" : "not"));

                    return result;
                }
            }
            catch (Exception exception)
            {
                Log.Error("Error while validating uniqueness of sid.", exception);
                throw new NetCimDataAccessException("Error while validating uniqueness of sid.", exception);
            }
        }

        public bool HasUserAccessToAllHostGroups()
        {
            Log.Debug("Check if current user has access to all host groups");
            
            try
            {
                // This check depends on the caller identity of the current call (the current
                // ClaimsPrincipal). Without one it throws instead of answering false.
                if (ClaimsPrincipal.Current != null)
                {
                    Log.DebugFormat("Get accessible host jobs for current user: {0}", ClaimsPrincipal.Current.Identity.Name);
                    var sids = GetSids(ClaimsPrincipal.Current.Claims);

                    using (var context = EntitiesFactory.CreateNetCimEntities())
                    {
                        // True when at least one profile whose SID is among the caller's SIDs
                        // grants access to all host groups. SIDs without a profile are ignored.
                        if (context.PermissionProfile.Where(profile => sids.Contains(profile.SID))
                                                     .Any(profile => profile.HasAccessToAllHostGroups))
                        {
                            Log.Debug("User has access to all host jobs");
                            return true;
                        }
                        else
                        {
                            Log.Debug("User has not access to all host jobs");
                            return false;
                        }
                    }

                }
                else
                {
                    Log.Warn("No operation context available.");
                    throw new NetCimDataAccessException("No operation context available.");
                }
            }
            catch (NetCimDataAccessException)
            {
                // Keeps the missing-context exception unwrapped. Anything else is wrapped without
                // being logged here.
                throw;
            }
            catch(Exception exception)
            {
                throw new NetCimDataAccessException("An unknown exception occurred while evaluating if user has access to all host groups.", exception);
            }
        }
        
        /// <summary>
        /// Counts the hosts returned by GetAccessibleHosts, within a context opened for this call.
        /// </summary>
        public int GetHostCount()
        {
            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    var hostCount = GetAccessibleHosts(context).Count();

                    return hostCount;
                }
            }
            catch (Exception exception)
            {
                Log.Error("Error while reading number of hosts.", exception);
                throw new NetCimDataAccessException("Error while reading number of hosts.", exception);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The group SIDs and the primary SID among the claims.
        /// </summary>
        private static IEnumerable<string> GetSids(IEnumerable<Claim> claims)
        {
            // Claim types are compared ignoring case. Values are returned unchanged, in claim
            // order, with duplicates kept, and evaluated lazily.
            return claims
                .Where(claim => claim.Type.Equals(ClaimTypes.GroupSid, StringComparison.InvariantCultureIgnoreCase) ||
                                claim.Type.Equals(ClaimTypes.PrimarySid, StringComparison.InvariantCultureIgnoreCase))
                .Select(claim => claim.Value);
        }

        /// <summary>
        /// Find returns an entity already tracked by the context, or else loads it. A missing ID is
        /// logged and raised as NetCimDataAccessException, which the public callers rethrow as is.
        /// </summary>
        private static Velvenor.NetCim6.Entities.PermissionProfile GetPermissionProfileEntity(int id, NetCimEntities context)
        {
            Velvenor.NetCim6.Entities.PermissionProfile entity = context.PermissionProfile.Find(id);
            if (entity == null)
            {
                var message = String.Format("Permission profile with id '{0}' does not exist.", id);
                Log.Error(message);
                throw new NetCimDataAccessException(message);
            }

            return entity;
        }

        /// <summary>
        /// Brings the profile's host group rows in line with the given list. Rows for groups not in
        /// the list are removed and rows for missing groups are added. For example, existing {1, 2}
        /// and list {2, 3} gives: remove 1, keep 2, add 3.
        /// </summary>
        private static void UpdateHostGroupPermissions(int permissionProfileID, IEnumerable<int> hostGroupPermissionsToSave, NetCimEntities context)
        {
            RemoveHostGroupPermissions(permissionProfileID, hostGroupPermissionsToSave, context);

            foreach (int hostGroupID in hostGroupPermissionsToSave)
            {
                // This looks up the database, not rows staged earlier in this loop, to decide
                // whether a row for this group already exists.
                if (context.HostGroupPermission.Where(x => x.PermissionProfileID == permissionProfileID && x.HostGroupID == hostGroupID).FirstOrDefault() == null)
                {
                    var hostGroupPermission = PermissionProfileBuilder.CreateHostGroupPermissionEntity(hostGroupID);

                    // The builder's entity gets its owning profile ID here before it is added.
                    hostGroupPermission.PermissionProfileID = permissionProfileID;
                    context.HostGroupPermission.Add(hostGroupPermission);
                }
            }
        }

        private static void RemoveHostGroupPermissions(int permissionProfileID, IEnumerable<int> hostGroupPermissionsToSave, NetCimEntities context)
        {
            // A row is removable when its HostGroupID is not in the keep-list.
            Func<HostGroupPermission, bool> isRemoved = entity =>
            {
                return !hostGroupPermissionsToSave.Any(hostGroupID => hostGroupID == entity.HostGroupID);
            };

            // The profile's rows are loaded first, and the keep-list test runs in memory on them,
            // because the delegate cannot be turned into a database query.
            var elementsToRemove = context.HostGroupPermission.Where(x => x.PermissionProfileID == permissionProfileID)
                .ToList()
                .Where(x => isRemoved(x));

            context.HostGroupPermission.RemoveRange(elementsToRemove);
        }

        /// <summary>
        /// Combines the roles of every profile whose SID equals one of the given SIDs. A SID
        /// matching nothing adds no role.
        /// </summary>
        private Role GetRolesBySids(IEnumerable<string> sids)
        {
            // Start with roles of none
            Role roles = 0;

            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    // This join runs on the in-memory SID sequence with the default string
                    // comparison, so a SID must match the stored value exactly, including case.
                    foreach (Velvenor.NetCim6.Entities.PermissionProfile profile in sids.Join(context.PermissionProfile, sid => sid, profile => profile.SID, (sid, profile) => profile))
                    {
                        var role = (Role)profile.Roles;

                        Log.DebugFormat("Role(s) '{0}' assigned over SID '{1}'", role.ToString(), profile.SID);

                        // Role values are OR-ed together. For example, one profile with 1 and
                        // another with 4 give 5, and no matching profile leaves 0.
                        roles |= role;
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error("Error while reading roles for sids.", exception);
                throw new NetCimDataAccessException("Error while reading roles for sids.", exception);
            }

            return roles;
        }

        /// <summary>
        /// Returns each given ID that has a profile. Callers compare the count of this list with
        /// their own input count.
        /// </summary>
        private ICollection<int> GetExistingIDs(IEnumerable<int> ids)
        {
            Log.Debug("Check which permission profile ids are existing.");

            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    // An ID appears once per matching profile, and the original input order is
                    // kept.
                    var existingIds = ids.Join(context.PermissionProfile, id => id, profile => profile.ID, (id, profile) => id).ToList();

                    Log.DebugFormat("{0} of {1} permission profiles are existing.", existingIds.Count, ids.Count());

                    return existingIds;
                }
            }
            catch (Exception exception)
            {
                Log.Error("Error while checking which permission profile ids are existing.", exception);
                throw new NetCimDataAccessException("Error while checking which permission profile ids are existing.", exception);
            }
        }

        #endregion
    }
}
