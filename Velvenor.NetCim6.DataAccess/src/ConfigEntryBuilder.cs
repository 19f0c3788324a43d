/*
 * Copies a stored setting's value, ID, name and read-only flag into a ConfigEntry one-to-one, with
 * no conversion or validation, so any null entity fields pass through unchanged.
 */
using Velvenor.NetCim6.Common.ConfigManagement;

namespace Velvenor.NetCim6.DataAccess
{
    internal static class ConfigEntryBuilder
    {
        #region Public Methods

        /// <summary>
        /// Create a config entry.
        /// </summary>
        /// <param name="entity">Setting.</param>
        /// <returns>Config entry.</returns>
        public static ConfigEntry CreateConfigEntry(Entities.Setting entity)
        {
            ConfigEntry setting = new ConfigEntry()
            {
                Value = entity.Value,
                ID = entity.ID,
                Name = entity.Name,
                IsReadOnly = entity.IsReadOnly
            };

            return setting;
        }
        #endregion
    }
}
