/*
 * Config entries are served by passing each request through a validation object and then a
 * data-access object, both given to the constructor and kept in readonly fields. Get and update
 * run the validator first, so a bad or unknown id, or a read-only entry on update, stops the call
 * before data access is reached. Listing skips validation and forwards filter, ordering and paging
 * unchanged. Each method rethrows its own exception family unchanged and wraps any other exception
 * in a NetCimException that keeps the original as inner exception.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.ConfigManagement;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core
{
    internal class ConfigManager : IConfigManager
    {
        #region constructor

        /// <summary>
        /// A null dependency fails fast, so the public methods use both fields without null checks.
        /// </summary>
        public ConfigManager(IConfigValidation validation, IConfigDataAccess dataAccess)
        {
            if (validation == null)
            {
                throw new ArgumentNullException("validation");
            }
            if (dataAccess == null)
            {
                throw new ArgumentNullException("dataAccess");
            }
            this.validation = validation;
            this.dataAccess = dataAccess;
        }

        #endregion

        #region public methods

        /// <exception cref="NetCimException"></exception>
        /// <exception cref="NetCimDataAccessException"></exception>
        public ListResult<ConfigEntry> ListConfigEntries(ConfigEntryFilter filter = null,
            IEnumerable<OrderDefinition<ConfigEntryPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            // With the defaults skip 0 and take 1000, the request is for entries from offset 0, up
            // to 1000. Only a NetCimDataAccessException escapes as is, and any other exception is
            // wrapped.
            try
            {
                return dataAccess.ListConfigEntries(filter, orderDefinitions, skip, take);
            }
            catch (NetCimDataAccessException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <exception cref="NetCimException"></exception>
        /// <exception cref="NetCimDataAccessException"></exception>
        public ConfigEntry GetConfigEntry(int id)
        {
            try
            {
                validation.ValidateGetConfigEntry(id);
                return dataAccess.GetConfigEntry(id);
            }
            catch (NetCimException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="NetCimException"></exception>
        /// <exception cref="NetCimDataAccessException"></exception>
        public bool UpdateConfigEntry(int id, ConfigAttributes attributes)
        {
            // This check sits outside the try, so the ArgumentNullException reaches the caller
            // unwrapped instead of being turned into a NetCimException by the catch-all.
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            try
            {
                validation.ValidateUpdateConfigEntry(id, attributes);

                var updated = dataAccess.UpdateConfigEntry(id, attributes);
                return updated;
            }
            catch (NetCimException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        #endregion

        #region private fields

        private readonly IConfigValidation validation;
        private readonly IConfigDataAccess dataAccess;

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
