/*
 * Keeps track of which package revision has been distributed to which content server. It also
 * reads the allocations, package summaries and content-server business hours used alongside those
 * records. Each public method opens its own NetCimEntities context from EntitiesFactory and
 * disposes it before returning, so no entity stays tracked between calls. Writing methods commit
 * with a single SaveChanges call. Failures inside the context work are logged and rethrown wrapped
 * in NetCimDataAccessException.
 */
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.PackageManagement;
using Velvenor.NetCim6.Entities;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using DistributedPackage = Velvenor.NetCim6.Common.PackageManagement.DistributedPackage;

namespace Velvenor.NetCim6.DataAccess
{
    internal class PackageDistributionDataAccess : IPackageDistributionDataAccess
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Creates or updates one DistributedPackage row per allocated package, matched on content
        /// server and package, giving each the given state, the current UTC time and no error
        /// message. It returns the IDs of the created rows followed by those of the updated ones;
        /// for example, two new and one existing give [new1, new2, existing1]. Revision is written
        /// only on new rows; existing rows keep theirs.
        /// </summary>
        public ICollection<int> AddDistributedPackages(IEnumerable<AllocatedPackage> allocatedPackages, PackageDistributionState state)
        {
            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // Find the existing distributed packages that belong to the allocated packages.
                    var joined = (from allocatedPackage in allocatedPackages
                                 join entity in context.DistributedPackage // Inner join
                                    on new
                                    {
                                        // Both anonymous types have the same member names and
                                        // types, so they compare by value and a row matches only
                                        // when ContentServerID and PackageID are both equal.
                                        allocatedPackage.ContentServerID,
                                        allocatedPackage.PackageID
                                    }
                                    equals new
                                    {
                                        entity.ContentServerID,
                                        entity.PackageID
                                    }
                                 select new
                                 {
                                     // Because the outer source is an in-memory sequence, LINQ to
                                     // Objects runs this join over the whole loaded and tracked
                                     // DistributedPackage set, and ToList materialises the pairs
                                     // once.
                                     AllocatedPackage = allocatedPackage,
                                     Entity = entity
                                 }).ToList();

                    // Create new distributed packages for the allocated packages that don't have one yet.
                    List<Entities.DistributedPackage> newEntities = new List<Entities.DistributedPackage>();
                    // One timestamp is shared by every new and updated row, so the whole batch
                    // carries the same StateTime.
                    var stateTime = System.DateTime.UtcNow;

                    // Except leaves out the allocated packages that found a row in the join;
                    // allocatedPackages is enumerated again here, so it must yield the same items
                    // on each pass.
                    foreach (var allocatedPackages_notExisting in allocatedPackages.Except(joined.Select(x => x.AllocatedPackage)))
                    {
                        var entity = new Entities.DistributedPackage
                        {
                            PackageID = allocatedPackages_notExisting.PackageID,
                            Revision = allocatedPackages_notExisting.PackageRevision,
                            ContentServerID = allocatedPackages_notExisting.ContentServerID,
                            State = (int)state,
                            StateTime = stateTime,
                            ErrorMessage = null
                        };
                        newEntities.Add(entity);
                    }

                    // Update the values of existing distributed packages.
                    foreach (var entities_Existing in joined.Select(x => x.Entity))
                    {
                        // These entities are tracked from the join, so changing them is enough for
                        // SaveChanges to write them.
                        entities_Existing.State = (int)state;
                        entities_Existing.StateTime = stateTime;
                        entities_Existing.ErrorMessage = null;
                    }

                    context.DistributedPackage.AddRange(newEntities);
                    context.SaveChanges();

                    // SaveChanges fills in the store-generated IDs of the new entities, which is
                    // why the IDs are read only after it.
                    var ids = newEntities.Select(x => x.ID).Concat(joined.Select(x => x.Entity.ID)).ToList();

                    return ids;
                }
            }
            catch (System.Exception ex)
            {
                Log.Error("Error while creating distributed packages.");
                throw new NetCimDataAccessException("Error while creating distributed packages.", ex);
            }
        }

        /// <summary>
        /// Sets the revision from the dictionary (entity ID to revision), the state, the UTC time
        /// and a cleared error message on each matching row, and returns the count SaveChanges
        /// reports. IDs with no row are skipped; for example, {5: 3, 9: 4} with only row 5 present
        /// updates one row.
        /// </summary>
        public int UpdateDistributedPackages(IDictionary<int, int> revisions, PackageDistributionState state)
        {
            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // Keys is an in-memory sequence, so this join also runs client-side over the
                    // loaded DistributedPackage set.
                    var entities = from id in revisions.Keys
                                   join distributedPackage in context.DistributedPackage
                                      on id equals distributedPackage.ID
                                   select distributedPackage;

                    var stateTime = System.DateTime.UtcNow;

                    foreach (var entity in entities)
                    {
                        // Every row the join yields has an ID taken from the keys, so this lookup
                        // cannot miss.
                        entity.Revision = revisions[entity.ID];
                        entity.State = (int)state;
                        entity.StateTime = stateTime;
                        entity.ErrorMessage = null;
                    }

                    return context.SaveChanges();
                }
            }
            catch (System.Exception ex)
            {
                Log.Error("Error while updating distributed package.");
                throw new NetCimDataAccessException("Error while updating distributed package.", ex);
            }
        }

        /// <summary>
        /// Moves the given rows to newState, but only those whose current state passes the
        /// requiredState check, and returns the count SaveChanges reports. contentServerIDs
        /// receives the distinct content servers of all matched rows.
        /// </summary>
        public int UpdateDistributedPackageState(IEnumerable<int> ids, PackageDistributionState requiredState, PackageDistributionState newState, string errorMessage, out ICollection<int> contentServerIDs)
        {
            Log.DebugFormat("Updating distributed package state: {0}. NewState: {1}", string.Join(", ", ids), newState);

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // This is a deferred query, run again by Any, by the foreach and by the Select
                    // below. The context hands back the same tracked instances each time, so the
                    // edits made in the loop are what SaveChanges writes.
                    var entities = from id in ids
                                   join distributedPackage in context.DistributedPackage
                                      on id equals distributedPackage.ID
                                   select distributedPackage;

                    var stateTime = System.DateTime.UtcNow;

                    if (entities.Any())
                    {
                        foreach (var entity in entities)
                        {
                            var state = (PackageDistributionState)entity.State;

                            // requiredState works as a set of flags: the check passes when every
                            // bit of the current state is also set in requiredState. With
                            // requiredState = A | B, a row in A passes and a row in C does not,
                            // and a row whose state is 0 always passes.
                            if ((state & requiredState) == state)
                            {
                                entity.State = (int)newState;
                                entity.StateTime = stateTime;
                                // The error message is kept only for the Failed state; any other
                                // state clears it.
                                if (newState == PackageDistributionState.Failed)
                                {
                                    entity.ErrorMessage = errorMessage;
                                }
                                else
                                {
                                    entity.ErrorMessage = null;
                                }

                                Log.DebugFormat("Set state of DistributedPackage entity. ID: {0}, PackageID: {1}, State: {2}.", entity.ID, entity.PackageID, state);
                            }
                            else
                            {
                                Log.WarnFormat("Current state of DistributedPackage entity does not match any of the required states. ID: {0}, PackageID: {1}, State: {2}, NewState: {3}.", entity.ID, entity.PackageID, state, newState);
                            }
                        }
                    }
                    else
                    {
                        Log.Debug("No DistributedPackage entities found to update.");
                    }

                    // Taken from every matched row, including rows the state check left unchanged,
                    // with duplicates removed.
                    contentServerIDs = entities.Select(x => x.ContentServerID).Distinct().ToList();

                    return context.SaveChanges();
                }
            }
            catch (System.Exception ex)
            {
                Log.Error("Error while updating distributed package state.");
                throw new NetCimDataAccessException("Error while updating distributed package state.", ex);
            }
        }

        /// <summary>
        /// Deletes the rows with the given IDs in one SaveChanges and returns its count; IDs
        /// without a row are ignored, and an empty list deletes nothing and returns 0.
        /// </summary>
        public int DeleteDistributedPackages(IEnumerable<int> ids)
        {
            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    var entities = from id in ids
                                   join distributedPackage in context.DistributedPackage
                                      on id equals distributedPackage.ID
                                   select distributedPackage;

                    // RemoveRange enumerates the join, which loads the matching rows so they can
                    // be marked deleted.
                    context.DistributedPackage.RemoveRange(entities);

                    return context.SaveChanges();
                }
            }
            catch (System.Exception ex)
            {
                Log.Error("Error while deleting distributed packages.");
                throw new NetCimDataAccessException("Error while deleting distributed packages.", ex);
            }
        }

        /// <summary>
        /// Returns one page from the DistributedPackageSummary set, with the filter and ordering
        /// turned into Dynamic LINQ strings by DistributedPackageListingHelper. NumItemsTotal
        /// counts DistributedPackage rows, and NumItemsFiltered counts the summary rows that pass
        /// the filter; with no filter string the total is reused. For example, skip 1000 and take
        /// 1000 return items 1001 to 2000 of the ordered result.
        /// </summary>
        public ListResult<DistributedPackage> ListDistributedPackages(DistributedPackageFilter filter = null, IEnumerable<OrderDefinition<DistributedPackagePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            Log.Debug("List distributed packages.");

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    string whereString = DistributedPackageListingHelper.Instance.CreateConditionString(filter);
                    string orderString = DistributedPackageListingHelper.Instance.CreateOrderingString(orderDefinitions);

                    int numItemsFiltered = 0;
                    int numItemsTotal = 0;
                    List<DistributedPackage> items = null;

                    if (!string.IsNullOrEmpty(whereString))
                    {
                        // Completely run the query so that the returned entities can be handed of to the caller to use.
                        var query = context.DistributedPackageSummary.Where(whereString).OrderBy(orderString);
                        // ToList runs the paged query first, so the mapping through
                        // DistributedPackageBuilder happens in memory rather than in the SQL
                        // translation.
                        items = query.Skip(skip).Take(take).ToList().Select(x => DistributedPackageBuilder.CreateDistributedPackage(x)).ToList();

                        numItemsTotal = context.DistributedPackage.Count();
                        // Counted on the filtered query without Skip and Take, so it covers all
                        // matches, not just this page.
                        numItemsFiltered = query.Count();
                    }
                    else
                    {
                        items = context.DistributedPackageSummary.OrderBy(orderString).Skip(skip).Take(take).ToList().Select(x => DistributedPackageBuilder.CreateDistributedPackage(x)).ToList();

                        numItemsTotal = context.DistributedPackage.Count();
                        numItemsFiltered = numItemsTotal;
                    }

                    return new ListResult<DistributedPackage>
                    {
                        Items = items,
                        NumItemsFiltered = numItemsFiltered,
                        NumItemsTotal = numItemsTotal
                    };
                }
            }
            catch (System.Exception ex)
            {
                Log.Error("Error while reading distributed packages.", ex);
                throw new NetCimDataAccessException("Error while reading distributed packages.", ex);
            }
        }

        /// <summary>
        /// The projection runs inside the query, and ToList completes it before the context is
        /// disposed.
        /// </summary>
        public ICollection<AllocatedPackage> ListAllocatedPackages()
        {
            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    return context.AllocatedPackage.Select(x => new AllocatedPackage
                    {
                        ContentServerID = x.ContentServerID,
                        PackageID = x.PackageID,
                        PackageRevision = x.PackageRevision
                    }).ToList();
                }
            }
            catch (System.Exception ex)
            {
                Log.Error("Error while reading allocated package.");
                throw new NetCimDataAccessException("Error while reading allocated package.", ex);
            }
        }

        /// <summary>
        /// Maps each content server ID to its business hours. A server gets null unless both start
        /// and end time are set, so one with only a start time maps to null.
        /// </summary>
        public IDictionary<int, BusinessTimeBlock?> ListContentServerBusinessTimeBlocks()
        {
            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    return context.ContentServer.ToDictionary(x => x.ID, x =>
                        (x.BusinessStartTime != null && x.BusinessEndTime != null)
                        ? new BusinessTimeBlock
                        {
                            BusinessStartTime = x.BusinessStartTime.Value,
                            BusinessEndTime = x.BusinessEndTime.Value
                        } 
                        : (BusinessTimeBlock?)null
                        );
                }
            }
            catch (System.Exception ex)
            {
                Log.Error("Error while reading content server business time blocks.");
                throw new NetCimDataAccessException("Error while reading content server business time blocks.", ex);
            }
        }
    }
}
