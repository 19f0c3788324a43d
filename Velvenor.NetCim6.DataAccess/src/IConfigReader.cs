/*
 * Declares paged listing of config entries and lookups by ID or by name.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.ConfigManagement;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Read contract for config entries (settings).
    /// </summary>
    public interface IConfigReader
    {
        ListResult<ConfigEntry> ListConfigEntries(ConfigEntryFilter filter = null, IEnumerable<OrderDefinition<ConfigEntryPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000);
        ConfigEntry GetConfigEntry(int id);
        /// <summary>
        /// Overload of GetConfigEntry keyed by the entry's name instead of its ID.
        /// </summary>
        ConfigEntry GetConfigEntry(string name);
        bool ConfigEntryExists(int id);
    }
}
