using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.Permission;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core
{
    /// <summary>
    /// Extends WCF authentication mechanism, based on permissions saved in database.
    /// </summary>
    public class AuthenticationManager : ClaimsAuthenticationManager
    {
        /// <summary>
        /// The type for the claims passed to WCF service activities.
        /// </summary>
        public const string NetCimClaimType = "netCIM";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IPermissionReader reader;

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationManager" /> class.
        /// </summary>
        public AuthenticationManager()
        {
            this.reader = PermissionDataAccessFactory.CreatePermissionDataAccess();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationManager" /> class.
        /// </summary>
        /// <param name="reader">The permission reader</param>
        public AuthenticationManager(IPermissionReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            this.reader = reader;
        }

        /// <summary>
        /// When overridden by a derived class, creates an <see cref="T:System.Security.Claims.ClaimsPrincipal" /> object by using the <see cref="T:System.Security.Claims.Claim" /> property of the incoming <see cref="T:System.Security.Claims.ClaimsPrincipal" />.
        /// </summary>
        /// <param name="resourceName">The string that contains the resource name.</param>
        /// <param name="incomingPrincipal">The incoming claims set.</param>
        /// <returns>
        /// A <see cref="T:System.Security.Claims.ClaimsPrincipal" /> object with the <see cref="T:System.Security.Claims.Claim" /> property set.
        /// </returns>
        public override ClaimsPrincipal Authenticate(string resourceName, ClaimsPrincipal incomingPrincipal)
        {
            if (incomingPrincipal != null && incomingPrincipal.Identity.IsAuthenticated)
            {
                var winUsername = incomingPrincipal.Identity.Name;
                // The cached principal is reused only while its group and deny-only SIDs are still
                // held by the caller; a cache hit skips the role lookup entirely.
                if (Cache.Instance[winUsername] is ClaimsPrincipal cached)
                {
                    // compare windows groupsid claims between cached and incoming principal
                    var cachedGroups = cached.Claims.Where(x => x.Type == ClaimTypes.GroupSid || x.Type == @"http://schemas.xmlsoap.org/ws/2005/05/identity/claims/denyonlysid").Select(x => x.Value);
                    var incomingGroups = incomingPrincipal.Claims.Where(x => x.Type == ClaimTypes.GroupSid || x.Type == @"http://schemas.xmlsoap.org/ws/2005/05/identity/claims/denyonlysid").Select(x => x.Value);
                    // Except only detects groups the caller lost, so a newly added group keeps the
                    // cached claims until the entry expires after at most 15 minutes, or 1 minute
                    // without use.
                    if (!cachedGroups.Except(incomingGroups).Any())
                    {
                        // since it's cached, it means that the roles have already been found by the store
                        // so if the groups are unchanged we return the previously cached result
                        return cached;
                    }

                    // The stale entry is dropped before the lookup so that an anonymous result
                    // below leaves nothing cached for this user.
                    Cache.Instance.Remove(winUsername);
                }

                // Roles is a flags value; each set flag adds its claim set below, and the HashSet
                // removes permissions shared by several roles.
                var roles = this.reader.GetRolesForUser(incomingPrincipal.Claims);
                // Anonymous callers get no netCIM claims and are never cached, so every call of
                // theirs queries the store again.
                if (roles != Role.NoRole)
                {
                    var claims = new HashSet<string>();

                    if (roles.HasFlag(Role.Administrator))
                    {
                        claims.UnionWith(RoleDefinition.Administrator);
                    }

                    if (roles.HasFlag(Role.User))
                    {
                        claims.UnionWith(RoleDefinition.User);
                    }

                    if (roles.HasFlag(Role.ContentServer))
                    {
                        claims.UnionWith(RoleDefinition.ContentServer);
                    }

                    if (roles.HasFlag(Role.PxeServer))
                    {
                        claims.UnionWith(RoleDefinition.PxeServer);
                    }

                    if (roles.HasFlag(Role.OsdHandler))
                    {
                        claims.UnionWith(RoleDefinition.OsdHandler);
                    }

                    // Claims are added to the incoming identity itself, so the cached principal
                    // and the returned one are the same object.
                    IEnumerable<Claim> newClaims = claims.Select(x => new Claim(AuthenticationManager.NetCimClaimType, x));
                    ((ClaimsIdentity)incomingPrincipal.Identity).AddClaims(newClaims);

                    // Absolute expiry in 15 minutes and a 1 minute sliding window both apply to
                    // this entry.
                    Cache.Instance.Insert(winUsername, incomingPrincipal, DateTime.UtcNow.AddMinutes(15), new TimeSpan(0, 1, 0));
                }
            }

            // Unauthenticated or anonymous principals come back unchanged, and CheckAccess then
            // finds no netCIM claim for them.
            return incomingPrincipal;
        }
    }
}
