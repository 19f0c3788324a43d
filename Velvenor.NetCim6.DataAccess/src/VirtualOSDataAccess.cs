/*
 * Reads and writes virtual operating systems and their version rows through the entity context.
 * Each public method opens its own context from EntitiesFactory; failures are logged and rethrown
 * as NetCimDataAccessException, while exceptions already of that type, such as the not-found error
 * from GetVirtualOSEntity, pass through unchanged. Listing applies a dynamic filter and ordering
 * string, counts the total and filtered rows, and pages the result. An update runs in a
 * transaction, so the version changes and the host notification stored procedure commit or roll
 * back together.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic.Core;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.VirtualOSManagement;
using Velvenor.NetCim6.Entities;
using VirtualOS = Velvenor.NetCim6.Common.VirtualOSManagement.VirtualOS;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// The data access for virtual operating systems and their versions.
    /// </summary>
    internal class VirtualOSDataAccess : IVirtualOSDataAccess
    {
        #region Fields

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns one page: skip 20 and take 10 give rows 21 to 30 of the filtered, ordered set,
        /// while the counts cover all rows and all filtered rows.
        /// </summary>
        public ListResult<VirtualOS> ListVirtualOperatingSystems(VirtualOSFilter filter = null, IEnumerable<OrderDefinition<VirtualOSPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            Log.Debug("List virtual operating systems.");

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // The helper turns the filter and order definitions into strings for
                    // System.Linq.Dynamic.Core; an empty condition means no filter.
                    string filterCondition = VirtualOSListingHelper.Instance.CreateConditionString(filter);
                    string orderDefinition = VirtualOSListingHelper.Instance.CreateOrderingString(orderDefinitions);

                    IQueryable<Entities.VirtualOS> query = string.IsNullOrEmpty(filterCondition) ? context.VirtualOS : context.VirtualOS.Where(filterCondition);
                    // The total ignores the filter: a filter matching 3 of 50 rows reports 50
                    // total and 3 filtered.
                    int numItemsTotal = context.VirtualOS.Count();
                    // Without a filter the second count query is skipped and the total is reused.
                    int numItemsFiltered = string.IsNullOrEmpty(filterCondition) ? numItemsTotal : query.Count();

                    // Ordering comes before Skip and Take, since paging in the query needs a
                    // defined order. Package and VirtualOSVersion are included so the builder,
                    // which runs in memory after ToList, finds them loaded.
                    List<VirtualOS> items = query.OrderBy(orderDefinition).Include(x => x.Package).Include(x => x.VirtualOSVersion).Skip(skip).Take(take).ToList()
                        .Select(x => VirtualOSBuilder.CreateVirtualOS(x)).ToList();

                    Log.DebugFormat("{0} virtual operating systems listed.", items.Count);

                    return new ListResult<VirtualOS>()
                    {
                        Items = items,
                        NumItemsTotal = numItemsTotal,
                        NumItemsFiltered = numItemsFiltered
                    };
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while reading virtual operating systems.", ex);
                throw new NetCimDataAccessException("Error while reading virtual operating systems.", ex);
            }
        }

        public VirtualOS GetVirtualOS(int id)
        {
            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // A missing ID throws the not-found exception from GetVirtualOSEntity, which
                    // the first catch rethrows without wrapping.
                    return VirtualOSBuilder.CreateVirtualOS(GetVirtualOSEntity(id, context));
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while reading virtual OS.", ex);
                throw new NetCimDataAccessException("Error while reading virtual OS.", ex);
            }
        }

        public bool VirtualOSExists(int id)
        {
            return Exists(context => context.VirtualOS.Any(x => x.ID == id));
        }

        public bool VirtualOSVersionExists(int id)
        {
            return Exists(context => context.VirtualOSVersion.Any(x => x.ID == id));
        }

        /// <summary>
        /// The name is compared ignoring case; idExclude lets an update keep its own name.
        /// </summary>
        public bool VirtualOSNameExists(string name, int? idExclude = null)
        {
            // Null or empty names are rejected before any context is opened, and this
            // ArgumentException is not wrapped.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Name cannot be empty.", "name");
            }

            // With idExclude null the ID test passes for every row, so every name is compared;
            // with idExclude 5, row 5's own name is ignored.
            return Exists(context => context.VirtualOS.Any(x => x.ID != idExclude && x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)));
        }

        public int AddVirtualOS(VirtualOSAttributes attributes, string packageID)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            Log.DebugFormat("Add new virtual OS. Name: '{0}'", attributes.Name);

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    Entities.VirtualOS entity = VirtualOSBuilder.CreateVirtualOSEntity(attributes, packageID);
                    context.VirtualOS.Add(entity);
                    // The ID is read only after SaveChanges, which writes the stored key back to
                    // the entity.
                    context.SaveChanges();

                    Log.DebugFormat("Virtual OS added. ID: '{0}', Name: '{1}'", entity.ID, entity.Name);
                    return entity.ID;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while adding virtual OS.", ex);
                throw new NetCimDataAccessException("Error while adding virtual OS.", ex);
            }
        }

        /// <summary>
        /// versions (when given) is the new version list: versions missing from it are removed,
        /// new ones added. Versions from overrideVersionFrom on were replaced and get a new
        /// modification time. A written change marks the hosts using this virtual OS as config
        /// changed, in the same transaction.
        /// </summary>
        public bool UpdateVirtualOS(int id, VirtualOSAttributes attributes, IEnumerable<VirtualOSVersionAttributes> versions, int? overrideVersionFrom, out string packageID)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            Log.DebugFormat("Update virtual OS. Name: '{0}'", attributes.Name);

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                using (var transaction = context.Database.BeginTransaction())
                {
                    try
                    {
                        var now = DateTime.UtcNow;
                        Entities.VirtualOS entity = GetVirtualOSEntity(id, context);
                        // The package ID comes from the existing row; the update never changes it.
                        packageID = entity.PackageID;

                        entity.Name = attributes.Name;
                        entity.Description = string.IsNullOrWhiteSpace(attributes.Description) ? null : attributes.Description;
                        entity.OSVersion = (int)attributes.OSVersion;
                        entity.OSArchitecture = (int)attributes.OSArchitecture;

                        if (versions != null)
                        {
                            // Versions are matched by number: existing 1, 2, 3 with given 2, 3, 4
                            // removes 1, updates 2 and 3, and adds 4.
                            var versionNumbers = versions.Select(x => x.Version).ToList();
                            // ToList takes the rows to remove before RemoveRange alters the
                            // version collection.
                            context.VirtualOSVersion.RemoveRange(entity.VirtualOSVersion.Where(x => !versionNumbers.Contains(x.Version)).ToList());
                            foreach (var version in versions)
                            {
                                // The lookup also sees versions added earlier in this loop, so a
                                // number given twice ends as one row holding the later
                                // description.
                                var versionEntity = entity.VirtualOSVersion.FirstOrDefault(x => x.Version == version.Version);
                                if (versionEntity == null)
                                {
                                    entity.VirtualOSVersion.Add(new Entities.VirtualOSVersion { Version = version.Version, Description = version.Description, CreationTime = now, ModifiedTime = now });
                                    continue;
                                }
                                versionEntity.Description = version.Description;
                                // With overrideVersionFrom null the lifted comparison is false and
                                // no existing version gets a new time; with 3, versions 3 and
                                // higher do. New versions always get the current time.
                                if (version.Version >= overrideVersionFrom)
                                {
                                    versionEntity.ModifiedTime = now;
                                }
                            }
                        }

                        // HasChanges compares against the loaded values, so assigning unchanged
                        // values leaves ModifiedTime alone and nothing is saved.
                        if (context.ChangeTracker.HasChanges())
                        {
                            entity.ModifiedTime = now;
                        }

                        // SaveChanges returns the number of written rows; zero means nothing
                        // differed, so the stored procedure is skipped and false is returned.
                        bool result = context.SaveChanges() > 0;
                        if (result)
                        {
                            context.Database.ExecuteStoredProcedureWithIdentifierListParameter("OnVirtualOSConfigChanged", id);
                        }
                        transaction.Commit();
                        return result;
                    }
                    catch (Exception)
                    {
                        // Rollback covers failures in SaveChanges, the stored procedure or Commit;
                        // the exception then goes on to the outer handlers.
                        transaction.Rollback();
                        throw;
                    }
                }
            }
            catch (NetCimDataAccessException)
            {
                // Not-found errors from GetVirtualOSEntity keep their message instead of being
                // wrapped again.
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while update of virtual OS.", ex);
                throw new NetCimDataAccessException("Error while update of virtual OS.", ex);
            }
        }

        public void DeleteVirtualOS(int id, out string packageID)
        {
            Log.DebugFormat("Delete virtual OS with id '{0}'.", id);

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    Entities.VirtualOS entity = GetVirtualOSEntity(id, context);
                    // The package ID is read before the row is removed and is handed back to the
                    // caller.
                    packageID = entity.PackageID;

                    // Version rows are removed explicitly along with their virtual OS, and a
                    // single SaveChanges writes both deletions.
                    context.VirtualOSVersion.RemoveRange(entity.VirtualOSVersion.ToList());
                    context.VirtualOS.Remove(entity);
                    context.SaveChanges();
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while deleting virtual OS.", ex);
                throw new NetCimDataAccessException("Error while deleting virtual OS.", ex);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Find checks the entities already loaded in the context before querying. A missing ID is
        /// logged and thrown as NetCimDataAccessException, which the callers let through unwrapped.
        /// </summary>
        private static Entities.VirtualOS GetVirtualOSEntity(int id, NetCimEntities context)
        {
            Entities.VirtualOS entity = context.VirtualOS.Find(id);
            if (entity == null)
            {
                string message = string.Format("Virtual OS with id '{0}' does not exist.", id);
                Log.Error(message);
                throw new NetCimDataAccessException(message);
            }
            return entity;
        }

        /// <summary>
        /// Runs one existence query on a fresh context and disposes it afterwards; failures of the
        /// three existence checks share one wrapped message.
        /// </summary>
        private static bool Exists(Func<NetCimEntities, bool> query)
        {
            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    return query(context);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while checking virtual OS existence.", ex);
                throw new NetCimDataAccessException("Error while checking virtual OS existence.", ex);
            }
        }

        #endregion
    }
}
