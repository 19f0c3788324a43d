/*
 * Forwards configuration entry reads and updates to a wrapped service, running each call through
 * AbstractManager so failures surface as the client's exception types instead of raw WCF
 * exceptions.
 */
using System;
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.ConfigManagement;

namespace Velvenor.NetCim6.Client
{
    internal class ConfigManager : AbstractManager, IConfigManager
    {
        private readonly IConfigManager manager;

        /// <summary>
        /// A null service is rejected here, so later calls never dereference a null field.
        /// </summary>
        public ConfigManager(IConfigManager manager)
        {
            if (manager == null)
                throw new ArgumentNullException("manager");

            this.manager = manager;
        }

        #region IConfigManager members

        public ConfigEntry GetConfigEntry(int id)
        {
            return ExecuteFunction(() => this.manager.GetConfigEntry(id));
        }

        /// <summary>
        /// Without arguments this asks for skip 0, take 1000, and all four values reach the wrapped
        /// service unchanged.
        /// </summary>
        public ListResult<ConfigEntry> ListConfigEntries(ConfigEntryFilter filter = null, IEnumerable<OrderDefinition<ConfigEntryPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            return ExecuteFunction(() => this.manager.ListConfigEntries(filter, orderDefinitions, skip, take));
        }

        public bool UpdateConfigEntry(int id, ConfigAttributes attributes)
        {
            return ExecuteFunction(() => this.manager.UpdateConfigEntry(id, attributes));
        }

        #endregion
    }
}
