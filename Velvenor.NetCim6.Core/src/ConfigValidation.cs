/*
 * Enforces the business rules for reading and updating config entries, throwing a
 * NetCimBusinessException whose key names the broken rule and, where there is one, carries the
 * offending id as detail. Each public method runs its checks in a fixed order. The local checks on
 * the id's range and on the attributes come first, and only then the checks that query the
 * injected config reader for existence and, on update, for read-only status. The first failing
 * check ends validation, so a caller sees one error at a time.
 */
using System;
using System.Linq;
using System.Reflection;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.ConfigManagement;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core
{
    internal class ConfigValidation : IConfigValidation
    {
        #region constructor

        public ConfigValidation(IConfigReader configReader)
        {
            if (configReader == null)
            {
                throw new ArgumentNullException("configReader");
            }
            this.configReader = configReader;
        }

        #endregion

        #region public methods

        /// <exception cref="NetCimBusinessException">'InvalidConfigEntryID'</exception>
        /// <exception cref="NetCimBusinessException">'UnknownConfigEntryID'</exception>
        public void ValidateGetConfigEntry(int id)
        {
            CheckValidID(id);
            CheckIDExists(id);
        }

        /// <exception cref="NetCimBusinessException">'InvalidConfigEntryID'</exception>
        /// <exception cref="NetCimBusinessException">'InvalidConfigEntryAttributes'</exception>
        /// <exception cref="NetCimBusinessException">'UnknownConfigEntryID'</exception>
        /// <exception cref="NetCimBusinessException">'ConfigEntryIsReadOnly'</exception>
        public void ValidateUpdateConfigEntry(int id, ConfigAttributes attributes)
        {
            CheckValidID(id);
            CheckValidAttributes(attributes);
            CheckIDExists(id);
            CheckWriteAccess(id);
        }

        #endregion

        #region private methods

        /// <exception cref="NetCimBusinessException">'InvalidConfigEntryID'</exception>
        private static void CheckValidID(int id)
        {
            // Zero and negative ids are rejected before any reader call. For example, id 0 throws
            // InvalidConfigEntryID with detail "0".
            if (id <= 0)
            {
                throw new NetCimBusinessException("InvalidConfigEntryID", id.ToString());
            }
        }

        /// <exception cref="NetCimBusinessException">'InvalidConfigEntryAttributes'</exception>
        private static void CheckValidAttributes(ConfigAttributes attributes)
        {
            // Validate returns a sequence of problems, and any single item is enough to reject the
            // attributes. The individual problems are not passed on in the exception.
            if (attributes.Validate().Any())
            {
                throw new NetCimBusinessException("InvalidConfigEntryAttributes");
            }
        }

        /// <exception cref="NetCimBusinessException">'UnknownConfigEntryID'</exception>
        private void CheckIDExists(int id)
        {
            if (!configReader.ConfigEntryExists(id))
            {
                throw new NetCimBusinessException("UnknownConfigEntryID", id.ToString());
            }
        }

        /// <exception cref="NetCimBusinessException">'ConfigEntryIsReadOnly'</exception>
        private void CheckWriteAccess(int id)
        {
            // This relies on CheckIDExists having run first in ValidateUpdateConfigEntry, so
            // GetConfigEntry is only asked for an id the reader has reported as existing.
            if (configReader.GetConfigEntry(id).IsReadOnly)
            {
                throw new NetCimBusinessException("ConfigEntryIsReadOnly", id.ToString());
            }
        }

        #endregion

        #region private fields

        private readonly IConfigReader configReader;

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
