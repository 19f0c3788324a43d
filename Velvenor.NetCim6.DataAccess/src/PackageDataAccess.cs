/*
 * Reads and writes package rows and their resource lists through the NetCimEntities context,
 * opening a fresh context from EntitiesFactory in each public call and disposing it before
 * returning. Reads map entities to the shared Package model via PackageBuilder. The update path
 * diffs each package's wanted resource list against the stored one in UpdateResources, raises the
 * revision of changed packages and runs the OnPackageConfigChanged stored procedure, all inside
 * one transaction. Argument checks throw before any database work, and failures inside the try
 * blocks are logged and rethrown as NetCimDataAccessException. Two private comparers define
 * resource identity by package and path, and resource equality by all tracked attributes.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using EntityFramework.BulkInsert.Extensions;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.PackageManagement;
using Velvenor.NetCim6.Entities;
using Package = Velvenor.NetCim6.Common.PackageManagement.Package;

namespace Velvenor.NetCim6.DataAccess
{
    internal class PackageDataAccess : IPackageDataAccess
    {
        #region ctor

        /// <summary>
        /// One logger is shared by all instances and named after the declaring type, which is found
        /// by reflection.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region interface implementation

        #region IPackageReader

        /// <summary>
        ///     Reads a list of packages depending on filter. Supports skip and take.
        ///     Returns the packages together with total and filtered counts. Throws a 'NetCimDataAccessException' on error.
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="orderDefinitions"></param>
        /// <param name="skip"></param>
        /// <param name="take"></param>
        /// <returns>List of packages.</returns>
        public ListResult<Package> ListPackages(PackageFilter filter = null,
            IEnumerable<OrderDefinition<PackagePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            Log.Debug("List packages.");

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    System.Linq.IQueryable<Entities.Package> entities = null;

                    // The helper turns the filter and order definitions into strings for
                    // System.Linq.Dynamic.Core. An empty condition string means no filtering, so
                    // the else branch skips Where entirely.
                    string conditionString = PackageListingHelper.Instance.CreateConditionString(filter);
                    string orderString = PackageListingHelper.Instance.CreateOrderingString(orderDefinitions);

                    int totalCount = 0;
                    int filteredCount = 0;

                    if (!string.IsNullOrEmpty(conditionString))
                    {
                        // With a condition, the total is counted over the whole table and the
                        // filtered count over the filtered query, which takes two separate count
                        // queries.
                        entities = context.Package.Where(conditionString).OrderBy(orderString);
                        totalCount = context.Package.Count();
                        filteredCount = entities.Count();
                    }
                    else
                    {
                        // Without a condition both counts are the same number, so one count query
                        // serves both.
                        entities = context.Package.OrderBy(orderString);
                        totalCount = entities.Count();
                        filteredCount = totalCount;
                    }

                    // Skip and Take run in the database on the ordered query. ToList then
                    // materializes the page, so the plain C# CreatePackage runs in memory rather
                    // than inside the query. Example: with 250 rows, 40 matching the filter, skip
                    // 20 and take 10, the result has 10 items, NumItemsFiltered 40 and
                    // NumItemsTotal 250.
                    List<Package> packages =
                        entities.Skip(skip).Take(take).ToList().Select(x => PackageBuilder.CreatePackage(x))
                            .ToList();

                    Log.DebugFormat("{0} packages listed.", packages.Count);

                    return new ListResult<Package>
                    {
                        Items = packages,
                        NumItemsFiltered = filteredCount,
                        NumItemsTotal = totalCount
                    };
                }
            }
            catch (Exception e)
            {
                // Any failure in building or running the query, including a dynamic condition or
                // ordering string that does not parse, reaches the caller wrapped in
                // NetCimDataAccessException.
                Log.Error("Error while reading packages.", e);
                throw new NetCimDataAccessException("Error while reading packages.", e);
            }
        }

        /// <summary>
        ///     Gets a package with passed id. ID must be unique.
        ///     Throws a 'NetCimDataAccessException' on error.
        /// </summary>
        /// <param name="id"></param>
        /// <returns>Package with the passed id.</returns>
        public Package GetPackage(string id)
        {
            // The argument checks sit outside the try block, so their exceptions reach the caller
            // unwrapped.
            if (id == null)
                throw new ArgumentNullException("id");
            if (id.Equals(string.Empty))
                throw new ArgumentException("id can not be empty.");

            Log.DebugFormat("Get package with id '{0}'.", id);

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // The ID is matched with an ignore-case comparison, and the first hit is
                    // taken.
                    Entities.Package package = context.Package.FirstOrDefault(
                        x => x.ID.Equals(id, StringComparison.InvariantCultureIgnoreCase));

                    // A missing package is reported as a NetCimDataAccessException. The first
                    // catch rethrows it as is, so it is not wrapped a second time.
                    if (package == null)
                    {
                        string errorMessage = string.Format("Package with id '{0}' does not exist.", id);
                        Log.Error(errorMessage);
                        throw new NetCimDataAccessException(errorMessage);
                    }

                    return PackageBuilder.CreatePackage(package);
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error("Error while reading package.", e);
                throw new NetCimDataAccessException("Error while reading package.", e);
            }
        }

        #endregion

        #region IPackageWriter

        /// <summary>
        ///     Add a new packages to database. Throws a 'NetCimDataAccessException' on error.
        /// </summary>
        /// <param name="ids">Package identifier.</param>
        public void AddPackages(IEnumerable<string> ids)
        {
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }
            // ids must be re-enumerable, because it is walked by Count, by both log lines and by
            // the entity projection.
            if (ids.Count() <= 0)
            {
                throw new ArgumentException("ids must contain at least one element.");
            }

            Log.DebugFormat("Add new packages. IDs: '{0}'", string.Join(", ", ids));

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // One UTC timestamp is shared as the revision time of every new package in the
                    // batch.
                    DateTime creation = DateTime.UtcNow;
                    // The projection is lazy. AddRange enumerates it and creates one revision-0
                    // entity per id, duplicates included.
                    IEnumerable<Entities.Package> packageEntities =
                        ids.Select(x => PackageBuilder.CreatePackageEntity(x, creation));
                    context.Package.AddRange(packageEntities);

                    // SaveChanges returns the number of written rows, and zero is treated as an
                    // error. This exception is itself caught below and wrapped in the generic
                    // adding error.
                    if (context.SaveChanges() <= 0)
                    {
                        throw new NetCimDataAccessException("Number of written objects must be greater than 0.");
                    }

                    Log.DebugFormat("Packages added. IDs: '{0}'", string.Join(", ", ids));
                }
            }
            catch (Exception e)
            {
                Log.Error("Error while adding packages.", e);
                throw new NetCimDataAccessException("Error while adding packages.", e);
            }
        }

        public IEnumerable<Package> UpdatePackages(IDictionary<string, IEnumerable<ResourceInfo>> packages)
        {
            if (packages == null)
            {
                throw new ArgumentNullException("packages");
            }
            // Here Count() is the dictionary's entry count. Each key is a package ID, and its
            // value is the complete wanted resource list for that package.
            if (packages.Count() <= 0)
            {
                throw new ArgumentException("packages must contain at least one element.");
            }

            Log.DebugFormat("Update packages. IDs: '{0}'", string.Join(", ", packages.Keys));

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // The per-package saves and the stored procedure call run inside this
                    // transaction, so they commit or roll back together.
                    using (DbContextTransaction transaction = context.Database.BeginTransaction())
                    {
                        try
                        {
                            // This is Enumerable.Join over the in-memory keys with the default
                            // string comparer, so a key must match the stored ID exactly,
                            // including case. The result is lazy and is evaluated again at Count,
                            // at the foreach and at the final Select.
                            IEnumerable<Entities.Package> packageEntitiesToUpdate = packages.Keys.Join(
                                context.Package,
                                packageID => packageID,
                                package => package.ID,
                                (packageID, package) => package);

                            // Every key must match a stored package. Example: keys A, B and C with
                            // only A and B stored join to 2 rows. Since 2 is not 3, the error
                            // rolls back and propagates unwrapped through both catch blocks.
                            if (packageEntitiesToUpdate.Count() != packages.Count())
                            {
                                throw new NetCimDataAccessException(
                                    "Unknown package identifier in set of packages to update.");
                            }

                            // All packages changed in this call get the same UTC revision time.
                            DateTime modificationTime = DateTime.UtcNow;

                            bool packageConfigurationChanged = false;

                            foreach (var packageEntity in packageEntitiesToUpdate)
                            {
                                // UpdateResources applies the resource diff on the shared context
                                // and reports whether anything was written. Only then is the
                                // revision raised, for example from 4 to 5, and saved.
                                if (UpdateResources(packageEntity.ID, packages[packageEntity.ID], context))
                                {
                                    // update package
                                    packageEntity.Revision += 1;
                                    packageEntity.RevisionTime = modificationTime;
                                    context.SaveChanges();

                                    packageConfigurationChanged = true;
                                }
                            }

                            // The stored procedure runs once for the whole batch and receives all
                            // requested keys, including packages whose resources did not change.
                            // It is skipped when no package changed.
                            if (packageConfigurationChanged)
                            {
                                context.Database.ExecuteStoredProcedureWithPackageIdentifierListParameter(
                                    "OnPackageConfigChanged", packages.Keys.ToArray());
                            }

                            transaction.Commit();

                            // After the commit, every requested package is returned, whether
                            // changed or not, mapped in memory.
                            return packageEntitiesToUpdate.Select(p => PackageBuilder.CreatePackage(p)).ToList();
                        }
                        catch (Exception)
                        {
                            // The rollback comes before the rethrow so that no partial revision or
                            // resource change is committed. The outer catches then decide whether
                            // to wrap the exception.
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (NetCimDataAccessException)
            {
                // Errors already of this type pass through without a second wrap. These include
                // the unknown-ID error and the errors wrapped by UpdateResources.
                throw;
            }
            catch (Exception e)
            {
                Log.Error("Error while updating packages.", e);
                throw new NetCimDataAccessException("Error while updating packages.", e);
            }
        }

        /// <summary>
        ///     Deletes a package with passed id. Throws a 'NetCimDataAccessException' on error.
        /// </summary>
        /// <param name="ids">Packages to delete.</param>
        public void DeletePackages(IEnumerable<string> ids)
        {
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }
            if (ids.Count() <= 0)
            {
                throw new ArgumentException("ids must contain at least one element.");
            }

            Log.DebugFormat("Delete packages. IDs: '{0}'", string.Join(", ", ids));

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // The given IDs are joined to stored packages with exact, case-sensitive
                    // matching. IDs with no match are skipped, so unknown IDs do not cause an
                    // error.
                    IEnumerable<Velvenor.NetCim6.Entities.Package> packageEntitiesToUpdate = ids.Join(
                                context.Package,
                                packageID => packageID,
                                package => package.ID,
                                (packageID, package) => package);

                    foreach (var entity in packageEntitiesToUpdate)
                    {
                        // Each package's resource rows are marked for removal along with the
                        // package itself, so the single SaveChanges below deletes both.
                        context.PackageResource.RemoveRange(entity.PackageResource);
                    }

                    context.Package.RemoveRange(packageEntitiesToUpdate);

                    // The returned count is not checked, so a call that names only unknown IDs
                    // completes without error.
                    context.SaveChanges();
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error("Error while deleting packages.", e);
                throw new NetCimDataAccessException("Error while deleting packages.", e);
            }
        }
        #endregion

        #region IPackageDataAccess
        /// <summary>
        ///     Returns true if package ids were found in database.
        /// </summary>
        /// <param name="ids">The package ids to look up in database.</param>
        /// <param name="unknownIDs">Collection of unknown IDs</param>
        /// <returns></returns>
        public bool PackageIDExists(IEnumerable<string> ids, out ICollection<string> unknownIDs)
        {
            // Only null is rejected. An empty ids sequence yields an empty unknownIDs and returns
            // true.
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // Because a comparer is passed, this is an in-memory Enumerable.Join over all
                    // package rows. It matches case-insensitively and keeps the caller's own
                    // spelling of each matched ID.
                    var packageIDstList = ids.Join(
                        context.Package,
                        a => a,
                        b => b.ID,
                        (a, b) => a,
                        StringComparer.InvariantCultureIgnoreCase)
                        .ToList();

                    // Except compares exactly and returns distinct values. Example: for ids pkg1
                    // and PKG9 with PKG1 stored, pkg1 matches and PKG9 is left as unknown, so the
                    // method returns false.
                    unknownIDs = ids.Except(packageIDstList).ToList();

                    if (unknownIDs.Count > 0)
                        Log.DebugFormat("Unknown packages or packages with assignments: {0}", string.Join(", ", unknownIDs));

                    return unknownIDs.Count == 0;
                }
            }
            catch (Exception e)
            {
                Log.Error("Error while checking which package ids are existing.", e);
                throw new NetCimDataAccessException("Error while checking which package ids are existing.", e);
            }
        }

        /// <summary>
        ///     Checks if packages exist and are new, i.e. not used by boot image, action, device driver, or virtual OS.
        /// </summary>
        /// <param name="ids">The package ids to look up in database.</param>
        /// <param name="invalidPackageIDs">Collection of unknown IDs</param>
        public bool ArePackagesNew(IEnumerable<string> ids, out ICollection<string> invalidPackageIDs)
        {
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // A package qualifies only when its ID is in ids and it has no linked boot
                    // image, action, driver collection or virtual OS. The filter and the ID
                    // projection form one query, which runs when Except enumerates it.
                    IQueryable<string> packageIDstList = context.Package.Where(
                        package =>
                            ids.Contains(package.ID) &&
                            (package.BootImage.Count == 0) &&
                            (package.Action.Count == 0) &&
                            (package.DriverCollection.Count == 0) &&
                            (package.VirtualOS.Count == 0))
                        .Select(package => package.ID);

                    // Every requested ID that is not returned is reported, whether it is missing
                    // or still referenced. Example: if A is stored and unreferenced and B is used
                    // by an action, the invalid list holds B and the result is false. Empty ids
                    // give true.
                    invalidPackageIDs = ids.Except(packageIDstList).ToList();

                    return invalidPackageIDs.Count == 0;
                }
            }
            catch (Exception e)
            {
                Log.Error("Error while checking which package ids are existing and new.", e);
                throw new NetCimDataAccessException("Error while checking which package ids are existing and new.",
                    e);
            }
        }

        public ResourceSummary GetPackageResourceSummary(string id)
        {
            if (id == null)
                throw new ArgumentNullException("id");
            if (id.Equals(string.Empty))
                throw new ArgumentException("id can not be empty.");

            Log.DebugFormat("Get resources of package with id '{0}'.", id);

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // PackageID is matched exactly, and the rows are materialized before mapping
                    // so the builder runs in memory. Package existence is not checked, so an
                    // unknown package yields an empty ResourceInfos list rather than an error.
                    List<ResourceInfo> infos =
                        context.PackageResource.Where(r => r.PackageID == id).ToList()
                            .Select(r => PackageResourceBuilder.CreatePackageResourceInfo(r)).ToList();

                    return new ResourceSummary
                    {
                        ResourceInfos = infos
                    };
                }
            }
            catch (Exception e)
            {
                Log.Error("Error while reading resources of package.", e);
                throw new NetCimDataAccessException("Error while reading resources of package.", e);
            }
        }
        #endregion

        #region utils

        /// <summary>
        /// Brings the stored resources of one package in line with resourceInfos on the caller's
        /// context, and returns true when any row was changed. Path comparisons decide which rows
        /// are deleted, inserted or updated, and a full-attribute comparison filters out unchanged
        /// rows. Errors are logged and wrapped here, so callers see NetCimDataAccessException.
        /// </summary>
        private bool UpdateResources(string packageID, IEnumerable<ResourceInfo> resourceInfos,
            NetCimEntities context)
        {
            var pathComparer = new ResourcePathComparer();
            var attributesComparer = new ResourceAttributeComparer();

            try
            {
                var freshInsertedResources =
                    resourceInfos.Select(f => PackageResourceBuilder.CreatePackageResourceEntity(packageID, f))
                        .ToList();
                // Existing rows are loaded with an ignore-case match on the package ID.
                var existingResources =
                    context.PackageResource.Where(x => x.PackageID.Equals(packageID, StringComparison.OrdinalIgnoreCase))
                        .ToList();

                // The set operations yield distinct elements, so duplicate paths in resourceInfos
                // collapse to one. Example: stored a (size 1) and b (size 2), wanted b (size 3)
                // and c. Delete is a and insert is c. Unchanged is empty because b's size differs,
                // so update is b.
                var entriesToDelete = existingResources.Except(freshInsertedResources, pathComparer).ToList();
                var entriesToInsert = freshInsertedResources.Except(existingResources, pathComparer).ToList();
                // An entry is unchanged when its path is already stored and its type, size and
                // modified time all equal the stored row's.
                var unchangedEntries =
                    freshInsertedResources.Except(entriesToInsert, pathComparer)
                        .Intersect(existingResources, attributesComparer).ToList();
                // The matched paths left after removing the unchanged ones have differing
                // attributes and need an update.
                var entriesToUpdate =
                    freshInsertedResources.Except(entriesToInsert, pathComparer).Except(unchangedEntries, pathComparer)
                        .ToList();

                foreach (var entryToUpdate in entriesToUpdate)
                {
                    // Each update entry has a stored counterpart by construction, and it is found
                    // here by package ID and path.
                    PackageResource db =
                        existingResources.First(ex => ex.PackageID.Equals(entryToUpdate.PackageID) && ex.Path.Equals(entryToUpdate.Path));

                    // Type, size and modified time are copied from the wanted entry.
                    db.Type = entryToUpdate.Type;
                    db.Size = entryToUpdate.Size;
                    db.ModifiedTime = entryToUpdate.ModifiedTime;         
                }

                // Deletions and attribute updates are tracked and written by SaveChanges, while
                // BulkInsert writes the new rows itself, outside change tracking.
                context.PackageResource.RemoveRange(entriesToDelete);
                context.BulkInsert(entriesToInsert);

                // SaveChanges counts only tracked changes, so inserts are checked separately. A
                // list with only new paths therefore still returns true.
                return (context.SaveChanges() > 0) || (entriesToInsert.Count > 0);
            }
            catch (Exception e)
            {
                Log.Error("Error while updating resource list of package.", e);
                throw new NetCimDataAccessException("Error while updating resource list of package.", e);
            }
        }

        /// <summary>
        /// Runs the CleanupPackages database function with the given age limit and returns the
        /// package IDs it reports as deleted.
        /// </summary>
        public ICollection<string> CleanupPackages(int maxAgePackageNotReferenced)
        {
            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    ObjectResult<string> deletedPackages = context.CleanupPackages(maxAgePackageNotReferenced);
                    // The result is copied into a list while the context is still open, because an
                    // ObjectResult reads from the live connection and can be enumerated only once.
                    return new List<string>(deletedPackages);
                }
            }
            catch (Exception e)
            {
                Log.Error("Error while cleaning up packages.", e);
                throw new NetCimDataAccessException("Error while cleaning up packages.", e);
            }
        }
        #endregion

        #region private members

        #region types
        /// <summary>
        /// Defines resource identity as the same package ID and the same path, both compared with
        /// string.Compare, which is case-sensitive. It drives the delete, insert and update split
        /// in UpdateResources.
        /// </summary>
        private class ResourcePathComparer : IEqualityComparer<PackageResource>
        {
            public bool Equals(PackageResource x, PackageResource y)
            {
                if (x == null) return y == null;
                return (string.Compare(x.PackageID, y.PackageID) == 0 &&
                        string.Compare(x.Path, y.Path) == 0);
            }

            public int GetHashCode(PackageResource codeh)
            {
                // The hash combines the two parts with XOR, and a null part contributes 0.
                return (codeh.PackageID != null ? codeh.PackageID.GetHashCode() : 0) ^
                       (codeh.Path != null ? codeh.Path.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Defines full equality as path identity plus equal type, size and modified time. It is
        /// used only to find unchanged entries through Intersect.
        /// </summary>
        private class ResourceAttributeComparer : IEqualityComparer<PackageResource>
        {
            public bool Equals(PackageResource x, PackageResource y)
            {
                if (x == null) return y == null;

                return (string.Compare(x.PackageID, y.PackageID) == 0 &&
                        string.Compare(x.Path, y.Path) == 0 &&
                        x.Type == y.Type &&
                        x.Size == y.Size &&
                        x.ModifiedTime == y.ModifiedTime);
            }

            public int GetHashCode(PackageResource codeh)
            {
                // All five compared fields feed the hash, so rows that differ only in size or time
                // usually land in different buckets.
                return (codeh.PackageID != null ? codeh.PackageID.GetHashCode() : 0) ^
                       (codeh.Path != null ? codeh.Path.GetHashCode() : 0) ^
                       codeh.Type.GetHashCode() ^
                       codeh.Size.GetHashCode() ^
                       codeh.ModifiedTime.GetHashCode();
            }
        }

        #endregion
        #endregion

        #endregion
    }
}
