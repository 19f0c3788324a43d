/*
 * Reads and writes content server records through a database context created and disposed within
 * each call. Each public method logs its work and turns unexpected errors into
 * NetCimDataAccessException. Get, update and delete find the record through
 * GetContentServerEntity, which throws if the ID is missing. Listing and single reads pair each
 * record with a count of its assignments, counting only those in host groups the supplied
 * permission reader makes accessible. ID existence checks go through GetExistingIDs, which opens
 * its own context.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using log4net;
using Velvenor.NetCim6.Entities;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.ContentServerManagement;
using ContentServer = Velvenor.NetCim6.Common.ContentServerManagement.ContentServer;

namespace Velvenor.NetCim6.DataAccess
{
    internal class ContentServerDataAccess: IContentServerDataAccess
    {
        #region fields

        /// <summary>
        /// One logger for the whole class, named after the declaring type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region public methods

        /// <summary>
        /// Filters, orders and pages the records; paging is applied after filtering and ordering,
        /// so skip and take count positions in the filtered, ordered result.
        /// </summary>
        public ListResult<ContentServer> ListContentServers(IRuntimePermissionReader permissionReader, ContentServerFilter filter = null,
            IEnumerable<OrderDefinition<ContentServerPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            Log.Debug("List content servers.");

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    IQueryable<Entities.ContentServer> contentServers = null;

                    // The condition string is applied to rows that have ContentServer and
                    // ContentServerAssignment properties, so any filter on assignment fields must
                    // use those names.
                    var conditionsString = ContentServerListingHelper.Instance.CreateConditionString(filter);
                    var orderingString = ContentServerListingHelper.Instance.CreateOrderingString(orderDefinitions);
                    
                    int numItemsTotal = 0, numItemsFiltered = 0;
                    if (!string.IsNullOrEmpty(conditionsString))
                    {
                        // GroupJoin with SelectMany and DefaultIfEmpty is a left outer join: a
                        // server with no assignment still yields one row, with a null assignment.
                        // A server with three assignments yields three rows, and projecting back
                        // to the server and applying Distinct folds them into one. Ordering comes
                        // last, after Distinct.
                        contentServers = context.ContentServer.GroupJoin(context.ContentServerAssignment,
                                contentServer => contentServer.ID,
                                contentServerAssignment => contentServerAssignment.ContentServerID,
                                (contentServer, joinedAssignments) => new { contentServer, joinedAssignments })
                                .SelectMany(x => x.joinedAssignments.DefaultIfEmpty(),
                                (x, assignment) => new { ContentServer = x.contentServer, ContentServerAssignment = assignment })
                            .Where(conditionsString).Select(x => x.ContentServer).Distinct().OrderBy(orderingString);

                        // The total counts every record regardless of the filter, while the
                        // filtered count uses the de-duplicated query, so a UI can show 'x of y'.
                        numItemsTotal = context.ContentServer.Count();
                        numItemsFiltered = contentServers.Count();
                    }
                    else
                    {
                        // With no condition the join is skipped, so total and filtered counts are
                        // equal.
                        contentServers = context.ContentServer.OrderBy(orderingString);
                        numItemsTotal = contentServers.Count();
                        numItemsFiltered = numItemsTotal;
                    }

                    // LINQ to Entities requires an ordered query before Skip, which is why
                    // ordering is applied in both branches. ToList runs the page query once and
                    // materializes it.
                    var paginatedList = contentServers.Skip(skip).Take(take).ToList();
                    // This deferred projection over the in-memory page is enumerated inside the
                    // query below, so only the page's IDs are sent to the database.
                    var ids = paginatedList.Select(ds => ds.ID);

                    // Only assignments in host groups the caller can access are loaded. If server
                    // 7 is assigned to groups A, B and C and the caller can reach A and C, server
                    // 7's count is 2.
                    var accessibleHostGroups = permissionReader.GetAccessibleHostGroups(context);
                    var assignments = accessibleHostGroups.Join(context.ContentServerAssignment,
                        hostGroup => hostGroup.ID,
                        assignment => assignment.HostGroupID,
                        (hostGroup, assignment) => new { hostGroup, assignment })
                        .Where(x => ids.Contains(x.assignment.ContentServerID)).Select(x => x.assignment).ToList();

                    // Counting happens in memory against the loaded assignments, once for each
                    // server on the page.
                    var items = paginatedList.Select(entity => ContentServerBuilder.CreateContentServer(entity, assignments.Count(ass=>ass.ContentServerID==entity.ID))).ToList();
                
                    Log.DebugFormat("{0} content servers listed.", items.Count);

                    return new ListResult<ContentServer>
                    {
                        Items = items,
                        NumItemsTotal =  numItemsTotal,
                        NumItemsFiltered = numItemsFiltered
                    };
                }
            }
            catch (Exception ex)
            {
                // This catch has no separate NetCimDataAccessException branch, so any exception
                // from the query helpers or builders is logged and wrapped again here.
                Log.Error("Error while reading content servers.", ex);
                throw new NetCimDataAccessException("Error while reading content servers.", ex);
            }
        }

        /// <summary>
        /// Throws NetCimDataAccessException if the ID is unknown; the assignment count uses the
        /// same accessibility rule as the listing.
        /// </summary>
        public ContentServer GetContentServer(IRuntimePermissionReader permissionReader, int id)
        {
            Log.Debug("Get content server.");

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    var contentServerEntity = GetContentServerEntity(id, context);

                    var accessibleHostGroups = permissionReader.GetAccessibleHostGroups(context);
                    // Unlike the listing, this count is computed in the database, and no rows are
                    // loaded.
                    var relatedAssignmentsCount = accessibleHostGroups.Join(context.ContentServerAssignment,
                        hostGroup => hostGroup.ID,
                        assignment => assignment.HostGroupID,
                        (hostGroup, assignment) => new { hostGroup, assignment }).Where(x => x.assignment.ContentServerID == id).Select(x => x.assignment).Count();
                    return ContentServerBuilder.CreateContentServer(contentServerEntity, relatedAssignmentsCount);
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while reading content server.", ex);
                throw new NetCimDataAccessException("Error while reading content server.", ex);
            }
        }

        public int AddContentServer(IContentServerAttributes attributes)
        {
            // The argument check sits outside the try block, so the caller gets a plain
            // ArgumentNullException rather than a wrapped one.
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            Log.DebugFormat("Add new content server. Internal Name: '{0}'", attributes.InternalName);

            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    var contentServerEntity = ContentServerBuilder.CreateContentServerEntity(attributes);

                    context.ContentServer.Add(contentServerEntity);
                    context.SaveChanges();

                    Log.DebugFormat("Content server added. ID: '{0}', internal name: '{1}'", contentServerEntity.ID, contentServerEntity.InternalName);
                    // The ID is read after SaveChanges so that a key generated by the store is the
                    // one returned.
                    return contentServerEntity.ID;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while adding content server.", ex);
                throw new NetCimDataAccessException("Error while adding content server.", ex);
            }
        }

        /// <summary>
        /// Overwrites every editable field with the attribute values. Returns whether SaveChanges
        /// wrote any rows, so submitting identical values can return false even though the record
        /// exists.
        /// </summary>
        public bool UpdateContentServer(int id, IContentServerAttributes attributes)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            Log.DebugFormat("Update content server. Internal Name: '{0}'", attributes.InternalName);

            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    var contentServerEntity = GetContentServerEntity(id, context);

                    contentServerEntity.InternalName = attributes.InternalName;
                    contentServerEntity.InternalSslEnabled = attributes.InternalSslEnabled;
                    contentServerEntity.ExternalName = attributes.ExternalName;
                    contentServerEntity.ExternalSslEnabled = attributes.ExternalSslEnabled;
                    contentServerEntity.Description = attributes.Description;
                    // A null business time definition clears both stored times, rather than
                    // leaving the old values in place.
                    TimeSpan? startTime = default(TimeSpan?);
                    TimeSpan? endTime = default(TimeSpan?);
                    var businessTimeDefinition = attributes.BusinessTimeDefinition;
                    if (businessTimeDefinition != null)
                    {
                        startTime = businessTimeDefinition.StartTime;
                        endTime = businessTimeDefinition.EndTime;
                    }
                    contentServerEntity.BusinessStartTime = startTime;
                    contentServerEntity.BusinessEndTime = endTime;

                    return context.SaveChanges() > 0;
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while update of content server.", ex);
                throw new NetCimDataAccessException("Error while update of content server.", ex);
            }
        }

        public void DeleteContentServer(int id)
        {
            Log.DebugFormat("Delete content server with id '{0}'.", id);

            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    // A missing ID throws before Remove, so deleting an unknown server fails
                    // instead of doing nothing silently.
                    var contentServerEntity = GetContentServerEntity(id, context);

                    context.ContentServer.Remove(contentServerEntity);
                    context.SaveChanges();

                    Log.DebugFormat("Content server deleted. ID: '{0}', internal name '{1}'", contentServerEntity.ID, contentServerEntity.InternalName);
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while deleting content server.", ex);
                throw new NetCimDataAccessException("Error while deleting content server.", ex);
            }
        }

        /// <summary>
        /// Reports whether another record already uses the name, ignoring case as the comparison is
        /// written. Pass idToExclude when updating, so that a record does not clash with itself:
        /// with record 5 named 'Srv1', checking 'srv1' and excluding 5 returns false.
        /// </summary>
        public bool CheckContentServerInternalNameExists(string internalName, int? idToExclude = null)
        {
            if (internalName == null)
            {
                throw new ArgumentNullException("internalName");
            }

            // Null and empty names are rejected before the try block, so these argument exceptions
            // reach the caller unwrapped.
            if (internalName.Equals(string.Empty))
            {
                throw new ArgumentException("Internal name cannot be empty.", "internalName");
            }

            Log.DebugFormat("Validate uniqueness of content server internal name '{0}'.", internalName);

            try
            {
                // A list, possibly empty, lets Contains be used in the query; an empty list
                // excludes nothing.
                var idsToExclude = new List<int>();
                if (idToExclude.HasValue)
                {
                    idsToExclude.Add(idToExclude.Value);
                }

                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    var exists = context.ContentServer
                        .Where(x => !idsToExclude.Contains(x.ID) && x.InternalName.Equals(internalName, StringComparison.InvariantCultureIgnoreCase)).Count() > 0;
                    Log.DebugFormat("Content server with internal name '{0}' does {1} exist.", internalName, exists ? "already" : "not");

                    return exists;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while validating uniqueness of content server internal name.", ex);
                throw new NetCimDataAccessException("Error while validating uniqueness of content server internal name.", ex);
            }
        }

        /// <summary>
        /// Has no try block of its own; a null ids throws from Distinct before any database access,
        /// while errors from the lookup arrive already wrapped.
        /// </summary>
        public bool CheckContentServerIDsExist(IEnumerable<int> ids, out ICollection<int> unknownIDs)
        {
            // De-duplicating first keeps the count comparison valid. For [3, 3, 8] with only 3
            // stored, the IDs become [3, 8], one exists against two requested, and unknownIDs is
            // [8]. The sequence stays deferred and is enumerated again by each later call.
            ids = ids.Distinct();

            bool result;
            var existingIDs = GetExistingIDs(ids);
            if (existingIDs.Count == ids.Count())
            {
                Log.Debug("All content servers are existing.");
                result = true;
                unknownIDs = new List<int>();
            }
            else
            {
                Log.Debug("Not all content servers are existing.");
                result = false;
                // Except yields the requested IDs that were not found, without duplicates.
                unknownIDs = ids.Except(existingIDs).ToList();
            }

            return result;
        }
        #endregion
        
        #region private methods
     
        /// <summary>
        /// Shared lookup for a single record. DbSet.Find checks entities the context already tracks
        /// before querying the database. A missing record is logged and reported as
        /// NetCimDataAccessException, which the calling methods rethrow unchanged.
        /// </summary>
        private static Entities.ContentServer GetContentServerEntity(int id, NetCimEntities context)
        {
            var contentServerEntity = context.ContentServer.Find(id);

            if (contentServerEntity == null)
            {
                var message = string.Format("Content server with id '{0}' does not exist.", id);
                Log.Error(message);

                throw new NetCimDataAccessException(message);
            }

            return contentServerEntity;
        }

        private ICollection<int> GetExistingIDs(IEnumerable<int> ids)
        {
            Log.Debug("Check which content servers are existing.");

            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    // The in-memory ID sequence is the outer side of the join, and each ID appears
                    // once for each matching record. IDs are keys and the caller passes distinct
                    // values, so the result holds each known ID once, and its count can be
                    // compared with the number requested.
                    var existingIDs = ids.Join(context.ContentServer,
                        id => id,
                        contentServer => contentServer.ID,
                        (id, contentServer) => id).ToList();

                    Log.DebugFormat("{0} of {1} content servers are existing.", existingIDs.Count, ids.Count());

                    return existingIDs;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while checking which content servers are existing.", ex);
                throw new NetCimDataAccessException("Error while checking which content servers are existing.", ex);
            }
        }

        #endregion
    }
}
