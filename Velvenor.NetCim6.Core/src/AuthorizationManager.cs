using System;
using System.Linq;
using System.Security.Claims;
using log4net;
using Velvenor.NetCim6.Common.Permission;

namespace Velvenor.NetCim6.Core
{
    /// <summary>
    /// Extends WCF authorization mechanism, based on permissions saved in database.
    /// </summary>
    public class AuthorizationManager : ClaimsAuthorizationManager
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorizationManager" /> class.
        /// </summary>
        public AuthorizationManager()
        {
        }

        /// <summary>
        /// When overridden by a derived class, determines if a <see cref="T:System.Security.Claims.ClaimsPrincipal" /> should be allowed to perform the operation on the resource.
        /// </summary>
        /// <param name="context">The authorization context.</param>
        /// <returns>
        ///   <c>true</c> if the user is allowed to perform the operation on the resource; otherwise, <c>false</c>.
        /// </returns>
        public override bool CheckAccess(AuthorizationContext context)
        {
            // more than one <action> element in the WCF service may exist
            // but only one of them should be relevant to the authorization process
            Claim actionClaim = context.Action.FirstOrDefault();
            // A request without an action claim is always denied.
            if (actionClaim == null)
            {
                return false;
            }

            // The action value must be an absolute URI, or the Uri constructor throws.
            Uri uri = new Uri(actionClaim.Value);
            // Only the last path segment names the permission, for example an action ending in
            // "/DeleteBootImages" checks the claim "DeleteBootImages".
            string name = uri.Segments[uri.Segments.Length - 1];

            // in this application only allowed permissions are saved
            // so either the user has this permission granted or not
            return context.Principal.HasClaim(AuthenticationManager.NetCimClaimType, name);
        }
    }
}
