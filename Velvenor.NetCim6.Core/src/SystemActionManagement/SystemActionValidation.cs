/*
 * Enforces business rules on system action requests before they reach data access. Ids must be
 * positive, attributes must pass their own Validate check, ids must be known to the reader, and
 * names must not clash with another action. Each public method chains these checks and throws
 * NetCimBusinessException, carrying a message key and sometimes the offending values, at the first
 * failure. In the shown sequences, local checks run before any reader lookup, so a malformed
 * request never queries the reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.SystemActionManagement;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core.SystemActionManagement
{
    internal class SystemActionValidation : ISystemActionValidation
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ISystemActionReader reader;

        public SystemActionValidation(ISystemActionReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            this.reader = reader;
        }
        
        public void ValidateGetSystemAction(int id)
        {
            CheckValidID(id);
            CheckIDExists(id);
        }

        public void ValidateAddSystemAction(SystemActionAttributes attributes)
        {
            CheckValidAttributes(attributes);
            CheckAttributes(attributes);
        }

        public void ValidateUpdateSystemAction(int id, SystemActionAttributes attributes)
        {
            CheckValidID(id);
            CheckValidAttributes(attributes);
            CheckIDExists(id);
            CheckAttributes(attributes, id);
        }

        public void ValidateDeleteSystemActions(IEnumerable<int> ids)
        {
            CheckValidIDs(ids);
            CheckIDsExist(ids);
        }

        private static void CheckValidID(int id)
        {
            // A single id is wrapped in an array so it shares the list check.
            CheckValidIDs(new []{id});
        }

        private static void CheckValidIDs(IEnumerable<int> ids)
        {
            // The query is deferred and is evaluated twice, by Any and by Join. For ids {3, 0, -2}
            // the exception carries "0,-2".
            var invalidIds = ids.Where(x => x <= 0);

            if (invalidIds.Any())
            {
                throw new NetCimBusinessException("InvalidSystemActionID", string.Join(",", invalidIds));
            }
        }

        private static void CheckValidAttributes(SystemActionAttributes attributes)
        {
            // Any result from Validate counts as failure. The individual results are not passed
            // into the exception.
            if (attributes.Validate().Any())
            {
                throw new NetCimBusinessException("InvalidSystemActionAttributes");
            }
        }

        private void CheckIDExists(int id)
        {
            if (!this.reader.IsSystemActionExisting(id))
            {
                throw new NetCimBusinessException("UnknownSystemActionID", id.ToString());
            }
        }

        private void CheckIDsExist(IEnumerable<int> ids)
        {
            ICollection<int> invalidIDs;
            // The invalidIDs output is not used. The message joins all requested ids with ", ", so
            // for {4, 9} with only 9 unknown it reads "4, 9".
            if (!this.reader.AreSystemActionsExisting(ids, out invalidIDs))
            {
                throw new NetCimBusinessException("UnknownSystemActionID", string.Join(", ", ids));
            }
        }

        /// <summary>
        /// idToExclude is null on add. On update it is the action's own id, so keeping an unchanged
        /// name is not reported as a duplicate.
        /// </summary>
        private void CheckAttributes(ISystemActionAttributes attributes, int? idToExclude = null)
        {
            if (this.reader.IsSystemActionNameExisting(attributes.Name, idToExclude))
            {
                throw new NetCimBusinessException("SystemActionNameAlreadyExists", attributes.Name);
            }
        }
    }
}
