/*
 * Reads and updates configuration settings stored in the Setting table. Each public method opens
 * its own entity context from EntitiesFactory and disposes it before returning. Listing builds
 * dynamic LINQ condition and ordering strings from the filter and order definitions, counts and
 * pages the rows, then maps them to ConfigEntry objects. The id lookup and the update share a
 * private helper that throws NetCimDataAccessException for an unknown id, so the row the update
 * changes is tracked by the same context that saves it. Failures come out as
 * NetCimDataAccessException, and the single-entry methods rethrow ones already of that type
 * without wrapping them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.ConfigManagement;
using Velvenor.NetCim6.Entities;

namespace Velvenor.NetCim6.DataAccess
{
    internal class ConfigDataAccess : IConfigDataAccess
    {
        /// <summary>
        /// Returns one page of entries plus two counts: NumItemsTotal for the whole table and
        /// NumItemsFiltered for the rows matching the filter. With skip 20 and take 10, the page
        /// holds positions 21 to 30 of the sorted, filtered result.
        /// </summary>
        public ListResult<ConfigEntry> ListConfigEntries(ConfigEntryFilter filter = null, IEnumerable<OrderDefinition<ConfigEntryPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            Log.Debug("List configuration entries.");
            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    IQueryable<Entities.Setting> settings = null;

                    // Both strings are parsed by System.Linq.Dynamic.Core into expressions, so
                    // filtering and sorting become part of the database query.
                    var conditionString = ConfigEntryListingHelper.Instance.CreateConditionString(filter);
                    var orderingString = ConfigEntryListingHelper.Instance.CreateOrderingString(orderDefinitions);

                    var numItemsFiltered = 0;
                    var numItemsTotal = 0;

                    // With no condition, both counts are the same and only one count query runs;
                    // with a condition, the unfiltered table is counted separately.
                    if (!String.IsNullOrEmpty(conditionString))
                    {
                        settings = context.Setting.Where(conditionString).OrderBy(orderingString);
                        numItemsTotal = context.Setting.Count();
                        numItemsFiltered = settings.Count();
                    }
                    else
                    {
                        settings = context.Setting.OrderBy(orderingString);
                        numItemsTotal = settings.Count();
                        numItemsFiltered = numItemsTotal;
                    }

                    // ToList runs the paged query first, so CreateConfigEntry is applied in memory
                    // to the fetched rows only and never has to be translated into SQL.
                    var entries = settings.Skip(skip).Take(take).ToList().Select(x => ConfigEntryBuilder.CreateConfigEntry(x)).ToList();

                    Log.DebugFormat("{0} configuration entries listed.", entries.Count);

                    return new ListResult<ConfigEntry>
                    {
                        Items = entries,
                        NumItemsFiltered = numItemsFiltered,
                        NumItemsTotal = numItemsTotal,
                    };
                }
            }
            catch (Exception e)
            {
                // Any exception from the listing is logged and wrapped in a new
                // NetCimDataAccessException.
                Log.Error("Error while reading configuration entries.", e);
                throw new NetCimDataAccessException("Error while reading configuration entries.", e);
            }
        }

        public ConfigEntry GetConfigEntry(int id)
        {
            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    // The helper throws NetCimDataAccessException for an unknown id, and the first
                    // catch passes that through unwrapped.
                    return ConfigEntryBuilder.CreateConfigEntry(GetConfigEntry(id, context));
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new NetCimDataAccessException("Error while reading configuration entry.", e);
            }
        }

        public ConfigEntry GetConfigEntry(string name)
        {
            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    // Names are compared case-insensitively and the first match is taken, so
                    // 'Timeout' and 'TIMEOUT' find the same row.
                    var configEntry = context.Setting.Where(s => s.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                    if (configEntry == null)
                    {
                        throw new NetCimDataAccessException(string.Format("Configuration entry with name '{0}' does not exist.", name));
                    }
                    return ConfigEntryBuilder.CreateConfigEntry(configEntry);
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new NetCimDataAccessException("Error while reading configuration entry.", e);
            }
        }

        public bool UpdateConfigEntry(int id, IConfigAttributes attributes)
        {
            // The null check sits outside the try, so callers get ArgumentNullException itself
            // rather than a wrapped one.
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    // The entity is loaded through this context, so the value change below is
                    // tracked and written by its SaveChanges.
                    var configEntry = GetConfigEntry(id, context);
                    if (configEntry.IsReadOnly)
                    {
                        throw new NetCimDataAccessException(string.Format("Configuration entry with id '{0}' is read-only.", id));
                    }

                    configEntry.Value = attributes.Value;

                    // The result is true only when SaveChanges reports at least one written row,
                    // and false when it writes none.
                    return context.SaveChanges() > 0;
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new NetCimDataAccessException("Error while updating configuration entry.", e);
            }
        }

        public bool ConfigEntryExists(int id)
        {
            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    // Find runs in a freshly created context, so the answer comes from the
                    // database. Unlike the getters, a missing id gives false instead of throwing.
                    return context.Setting.Find(id) != null;
                }
            }
            catch (Exception e)
            {
                throw new NetCimDataAccessException("Error while checking configuration entry exists.", e);
            }
        }

        /// <summary>
        /// Shared by the id lookup and the update. The returned entity stays attached to the
        /// caller's context.
        /// </summary>
        private static Setting GetConfigEntry(int id, NetCimEntities context)
        {
            Setting configEntry = context.Setting.Find(id);
            if (configEntry == null)
            {
                throw new NetCimDataAccessException(string.Format("Configuration entry with id '{0}' does not exist.", id));
            }
            return configEntry;
        }

        /// <summary>
        /// The logger is named after the declaring type found by reflection, so this line needs no
        /// class name written into it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
