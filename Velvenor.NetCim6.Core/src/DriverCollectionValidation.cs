/*
 * Enforces business rules for driver collections using one injected reader. The id checks work on
 * arrays, so single-id get and update share code with multi-id delete, and their messages list
 * every offending id joined by commas rather than only the first. The duplicate check is made on
 * the combination of hardware type, OS version and OS architecture, not on a name. As in the other
 * validators, local checks run before reader queries, and the first failing check throws a
 * NetCimBusinessException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.DriverCollectionManagement;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core
{
    internal class DriverCollectionValidation : IDriverCollectionValidation
    {
        #region constructor

        public DriverCollectionValidation(IDriverCollectionReader driverCollectionReader)
        {
            if (driverCollectionReader == null)
            {
                throw new ArgumentNullException("driverCollectionReader");
            }
            this.driverCollectionReader = driverCollectionReader;
        }

        #endregion

        #region public methods

        /// <exception cref="NetCimBusinessException">'InvalidDriverCollectionID'</exception>
        /// <exception cref="NetCimBusinessException">'UnknownDriverCollectionID'</exception>
        public void ValidateGetDriverCollection(int id)
        {
            // A single id is passed as a one-element params array, so get shares the multi-id
            // checks.
            CheckValidIDs(id);
            CheckIDsExist(id);
        }

        /// <exception cref="NetCimBusinessException">'InvalidDriverCollectionAttributes'</exception>
        /// <exception cref="NetCimBusinessException">'DriverCollectionAlreadyExists'</exception>
        public void ValidateAddDriverCollection(DriverCollectionAttributes attributes)
        {
            CheckValidAttributes(attributes);
            CheckAttributes(attributes);
        }

        /// <exception cref="NetCimBusinessException">'UnknownDriverCollectionID'</exception>
        /// <exception cref="NetCimBusinessException">'InvalidDriverCollectionID'</exception>
        /// <exception cref="NetCimBusinessException">'InvalidDriverCollectionAttributes'</exception>
        /// <exception cref="NetCimBusinessException">'DriverCollectionAlreadyExists'</exception>
        public void ValidateUpdateDriverCollection(int id, DriverCollectionAttributes attributes)
        {
            CheckValidIDs(id);
            CheckValidAttributes(attributes);
            CheckIDsExist(id);
            CheckAttributes(attributes, id);
        }

        /// <exception cref="NetCimBusinessException">'InvalidDriverCollectionID'</exception>
        /// <exception cref="NetCimBusinessException">'UnknownDriverCollectionID'</exception>
        public void ValidateDeleteDriverCollections(IEnumerable<int> ids)
        {
            // The sequence is materialized once, so the same array feeds both checks and a lazy
            // source is not enumerated twice.
            var idsArray = ids.ToArray();
            CheckValidIDs(idsArray);
            CheckIDsExist(idsArray);
        }

        #endregion

        #region private methods

        /// <exception cref="NetCimBusinessException">'InvalidDriverCollectionID'</exception>
        private static void CheckValidIDs(params int[] ids)
        {
            // invalidIds is a lazy query that is evaluated by Any and again by Join. For example,
            // ids {3, 0, -2} yield the detail "0,-2".
            var invalidIds = ids.Where(x => x <= 0);
            if (invalidIds.Any())
            {
                throw new NetCimBusinessException("InvalidDriverCollectionID", string.Join(",", invalidIds));
            }
        }

        /// <exception cref="NetCimBusinessException">'InvalidDriverCollectionAttributes'</exception>
        private static void CheckValidAttributes(DriverCollectionAttributes attributes)
        {
            if (attributes.Validate().Any())
            {
                throw new NetCimBusinessException("InvalidDriverCollectionAttributes");
            }
        }

        /// <exception cref="NetCimBusinessException">'UnknownDriverCollectionID'</exception>
        private void CheckIDsExist(params int[] ids)
        {
            ICollection<int> invalidIds;
            // When the reader reports false, the ids it returns through invalidIds become the
            // comma-joined detail.
            if (!driverCollectionReader.CheckDriverCollectionIDsExist(ids, out invalidIds))
            {
                throw new NetCimBusinessException("UnknownDriverCollectionID", string.Join(",", invalidIds));
            }
        }

        private void CheckAttributes(DriverCollectionAttributes attributes, int? idExclude = null)
        {
            // The duplicate check passes the triple of hardware type, OS version and OS
            // architecture to the reader. Update passes its own id as idExclude, add passes null,
            // and the exception carries no detail.
            if (driverCollectionReader.CheckDriverCollectionExists(attributes.HardwareTypeID, attributes.OSVersion,
                attributes.OSArchitecture, idExclude))
            {
                throw new NetCimBusinessException("DriverCollectionAlreadyExists");
            }
        }

        #endregion

        #region private fields

        private readonly IDriverCollectionReader driverCollectionReader;

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
