/*
 * Enforces business rules for permission profiles using two injected readers, one for profiles and
 * one for host groups. Get and delete only check that the id is positive and known. Add and update
 * also require valid attributes, host groups that the host group reader confirms for every listed
 * id, and a SID that the profile reader does not report as existing. Checks run from local to
 * reader-backed, and the first failure throws a NetCimBusinessException keyed by the rule, with
 * the offending id, ids or SID as detail where available.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.Permission;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core
{
    internal class PermissionValidation : IPermissionValidation
    {
        #region constructor

        /// <summary>
        /// Both readers are required and are checked here, so the later checks can use them freely.
        /// </summary>
        public PermissionValidation(IPermissionReader permissionReader, IHostGroupReader hostGroupReader)
        {
            if (permissionReader == null)
            {
                throw new ArgumentNullException("permissionReader");
            }
            if (hostGroupReader == null)
            {
                throw new ArgumentNullException("hostGroupReader");
            }
            this.permissionReader = permissionReader;
            this.hostGroupReader = hostGroupReader;
        }

        #endregion

        #region public methods

        /// <exception cref="NetCimBusinessException">'UnknownPermissionProfileID'</exception>
        /// <exception cref="NetCimBusinessException">'InvalidPermissionProfileID'</exception>
        public void ValidateGetPermissionProfile(int id)
        {
            // A single id goes through the params array form, so the message lists it as the only
            // invalid id.
            CheckValidIDs(id);
            CheckIDExists(id);
        }

        /// <exception cref="NetCimBusinessException">'InvalidPermissionProfileAttributes'</exception>
        /// <exception cref="NetCimBusinessException">'UnknownHostGroupID'</exception>
        /// <exception cref="NetCimBusinessException">'InvalidPermissionProfileID'</exception>
        public void ValidateAddPermissionProfile(PermissionProfileAttributes attributes)
        {
            CheckValidAttributes(attributes);
            CheckAttributes(attributes);
        }

        /// <exception cref="NetCimBusinessException">'UnknownPermissionProfileID'</exception>
        /// <exception cref="NetCimBusinessException">'InvalidPermissionProfileID'</exception>
        /// <exception cref="NetCimBusinessException">'InvalidPermissionProfileAttributes'</exception>
        /// <exception cref="NetCimBusinessException">'UnknownHostGroupID'</exception>
        public void ValidateUpdatePermissionProfile(int id, PermissionProfileAttributes attributes)
        {
            CheckValidIDs(id);
            CheckValidAttributes(attributes);
            CheckIDExists(id);
            // Update passes its own id as idToExclude to the SID check, whereas add passes null.
            CheckAttributes(attributes, id);
        }

        /// <exception cref="NetCimBusinessException">'UnknownPermissionProfileID'</exception>
        /// <exception cref="NetCimBusinessException">'InvalidPermissionProfileID'</exception>
        public void ValidateDeletePermissionProfile(int id)
        {
            CheckValidIDs(id);
            CheckIDExists(id);
        }

        #endregion

        #region private methods

        /// <exception cref="NetCimBusinessException">'InvalidPermissionProfileID'</exception>
        private static void CheckValidIDs(params int[] ids)
        {
            // This lazy filter is evaluated twice, by Any and by Join. For example, an input of
            // {0} produces the detail "0".
            var invalidIds = ids.Where(x => x <= 0);
            if (invalidIds.Any())
            {
                throw new NetCimBusinessException("InvalidPermissionProfileID", string.Join(",", invalidIds));
            }
        }

        /// <exception cref="NetCimBusinessException">'InvalidPermissionProfileAttributes'</exception>
        private static void CheckValidAttributes(PermissionProfileAttributes attributes)
        {
            // Any returned problem rejects the attributes, and the problems themselves are not
            // reported.
            if (attributes.Validate().Any())
            {
                throw new NetCimBusinessException("InvalidPermissionProfileAttributes");
            }
        }

        /// <exception cref="NetCimBusinessException">'UnknownPermissionProfileID'</exception>
        private void CheckIDExists(int id)
        {
            if (!permissionReader.PermissionProfileExists(id))
            {
                throw new NetCimBusinessException("UnknownPermissionProfileID", id.ToString());
            }
        }

        /// <exception cref="NetCimBusinessException">'UnknownHostGroupID'</exception>
        private void CheckAttributes(IPermissionProfileAttributes attributes, int? idToExclude = null)
        {
            ICollection<int> invalidIds;
            // Host groups are checked before the SID, so a profile with both an unknown host group
            // and a taken SID reports UnknownHostGroupID. The unknown ids come back through
            // invalidIds and are joined with commas, so 4 and 9 give "4,9".
            if (!hostGroupReader.HostGroupsExist(attributes.HostGroupIDs, out invalidIds))
            {
                throw new NetCimBusinessException("UnknownHostGroupID", string.Join(",", invalidIds));
            }
            // The SID itself is the detail of the exception, so the caller can see which value
            // clashed.
            if (permissionReader.IsPermissionProfileWithSidExisting(attributes.SID, idToExclude))
            {
                throw new NetCimBusinessException("PermissionProfileWithSpecifiedSIDAlreadyExists", attributes.SID);
            }
        }

        #endregion

        #region private fields

        private readonly IPermissionReader permissionReader;
        private readonly IHostGroupReader hostGroupReader;

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
