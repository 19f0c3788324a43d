/*
 * Reads and writes system action rows through a NetCimEntities context that each call creates and
 * disposes itself. Entities are turned into SystemAction objects with SystemActionBuilder. Listing
 * converts the filter and order definitions into dynamic LINQ strings via
 * SystemActionListingHelper and returns one page along with total and filtered counts. Get, update
 * and delete find rows by ID and raise NetCimDataAccessException for unknown identifiers, while
 * other failures are logged and wrapped in that exception type. The existence and name checks each
 * open their own context, separate from any later add or update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.SystemActionManagement;
using Velvenor.NetCim6.Entities;
using SystemAction = Velvenor.NetCim6.Common.SystemActionManagement.SystemAction;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Holds no instance state beyond the static logger, so every public call works only on the
    /// context it creates.
    /// </summary>
    internal class SystemActionDataAccess : ISystemActionDataAccess
    {
        #region Fields

        /// <summary>
        /// The logger is named after this class, found through reflection on the declaring type of
        /// the static initializer.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Public Methods

        /// <summary>
        /// Provides a list of system actions.
        /// </summary>
        /// <param name="filter">Filter to apply to the result set.</param>
        /// <param name="orderDefinitions">Sort order of the result set.</param>
        /// <param name="skip">Number of list entries to skip.</param>
        /// <param name="take">Number of list entries to return.</param>
        /// <returns>List of system actions.</returns>
        public ListResult<SystemAction> ListSystemActions(SystemActionFilter filter = null, IEnumerable<OrderDefinition<SystemActionPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            Log.Debug("List system actions.");

            // Every exception inside is logged and wrapped. This method has no separate rethrow
            // clause, so a NetCimDataAccessException raised inside is wrapped once more.
            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // The query is assigned in both branches below, depending on whether a filter
                    // condition exists.
                    IQueryable<Entities.SystemAction> systemActionQuery = null;

                    // When the helper returns a null or empty condition, no Where is applied at
                    // all.
                    string filterCondition = SystemActionListingHelper.Instance.CreateConditionString(filter);
                    string orderDefinition = SystemActionListingHelper.Instance.CreateOrderingString(orderDefinitions);

                    int numItemsTotal = 0;
                    int numItemsFiltered = 0;

                    // With a filter, the total is counted on the whole table and the filtered
                    // count on the filtered query. For example, 40 rows with 7 matches gives
                    // NumItemsTotal 40 and NumItemsFiltered 7.
                    if (!string.IsNullOrEmpty(filterCondition))
                    {
                        systemActionQuery = context.SystemAction.Where(filterCondition).OrderBy(orderDefinition);
                        numItemsTotal = context.SystemAction.Count();
                        numItemsFiltered = systemActionQuery.Count();
                    }
                    else
                    {
                        // Without a filter, one Count serves as both the total and the filtered
                        // count.
                        systemActionQuery = context.SystemAction.OrderBy(orderDefinition);
                        numItemsTotal = systemActionQuery.Count();
                        numItemsFiltered = numItemsTotal;
                    }

                    // Skip and Take are applied to the ordered IQueryable before the first ToList,
                    // so paging is part of the database query. The entities are then converted in
                    // memory. With skip 0 and the default take of 1000, at most 1000 items come
                    // back even if the counts are larger.
                    List<SystemAction> systemActions = systemActionQuery.Skip(skip).Take(take).ToList().Select(x => SystemActionBuilder.CreateSystemAction(x)).ToList();

                    Log.DebugFormat("{0} system actions listed.", systemActions.Count);

                    // The counts describe the whole set, while Items holds only the requested
                    // page.
                    ListResult<SystemAction> result = new ListResult<SystemAction>()
                    {
                        Items = systemActions,
                        NumItemsTotal = numItemsTotal,
                        NumItemsFiltered = numItemsFiltered
                    };

                    return result;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while reading system actions.", ex);
                throw new NetCimDataAccessException("Error while reading system actions.", ex);
            }
        }

        /// <summary>
        /// Gets a system action.
        /// </summary>
        /// <param name="id">System action identifier.</param>
        /// <returns>System action.</returns>
        public SystemAction GetSystemAction(int id)
        {
            Log.Debug("Get system action.");

            try
            {
                // The context is disposed on return, after the builder has copied everything it
                // needs from the entity.
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // GetSystemActionEntity throws NetCimDataAccessException for an unknown ID.
                    // The first catch rethrows it unchanged, so the "does not exist" message is
                    // not wrapped a second time.
                    SystemAction systemAction = SystemActionBuilder.CreateSystemAction(GetSystemActionEntity(id, context));
                    return systemAction;
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while reading system action.", ex);
                throw new NetCimDataAccessException("Error while reading system action.", ex);
            }
        }

        /// <summary>
        /// Adds a new system action.
        /// </summary>
        /// <param name="attributes">System action attributes.</param>
        /// <param name="packageID">Package identifier.</param>
        /// <returns>System action ID.</returns>
        public int AddSystemAction(ISystemActionAttributes attributes, string packageID)
        {
            // The check sits outside the try, so the caller gets a plain ArgumentNullException
            // instead of a wrapped one.
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            Log.DebugFormat("Add new system action. Name: '{0}'", attributes.Name);

            try
            {
                using (NetCimEntities context = Entities.EntitiesFactory.CreateNetCimEntities())
                {
                    // create new system action
                    Entities.SystemAction systemActionEntity = SystemActionBuilder.CreateSystemActionEntity(attributes, packageID);
                    // The new entity is only tracked here; nothing is written until SaveChanges.
                    context.SystemAction.Add(systemActionEntity);

                    // save system action
                    if (context.SaveChanges() <= 0)
                    {
                        // Because this throw is inside the try, the catch below wraps it in
                        // another NetCimDataAccessException.
                        throw new NetCimDataAccessException("Number of written objects must be greater than 0.");
                    }

                    Log.DebugFormat("System action added. ID: '{0}', Name: '{1}'", systemActionEntity.ID, systemActionEntity.Name);

                    // The ID is read only after SaveChanges, once the saved entity carries its
                    // key.
                    return systemActionEntity.ID;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while adding system action.", ex);
                throw new NetCimDataAccessException("Error while adding system action.", ex);
            }
        }

        /// <summary>
        /// Updates a system action.
        /// </summary>
        /// <param name="id">System action idendifier.</param>
        /// <param name="attributes">System action attributes.</param>
        /// <returns>True if system action was updated.</returns>
        public bool UpdateSystemAction(int id, ISystemActionAttributes attributes)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            // attributes.Name may be null here; DebugFormat only formats it.
            Log.DebugFormat("Update system action. Name: '{0}'", attributes.Name);

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // The lookup and save share an explicit transaction. Any exception inside
                    // rolls it back and is rethrown to the outer catches.
                    using (var transaction = context.Database.BeginTransaction())
                    {
                        try
                        {
                            // An unknown ID throws NetCimDataAccessException here. The transaction
                            // is rolled back, and the outer catch passes the exception on
                            // unwrapped.
                            Entities.SystemAction systemAction = GetSystemActionEntity(id, context);

                            // The values are copied as given, so blank text is not converted to
                            // null here. PackageID and CreationTime keep their stored values.
                            systemAction.Name = attributes.Name;
                            systemAction.Description = attributes.Description;
                            systemAction.RebootAfterExecution = attributes.RebootAfterExecution;
                            systemAction.PowerShellCodeBlock = attributes.PowerShellCodeBlock;

                            // SaveChanges returns the number of rows written. If the new values
                            // equal the stored ones, nothing may be written and the method returns
                            // false.
                            bool result = context.SaveChanges() > 0;

                            // The commit happens only after SaveChanges has succeeded.
                            transaction.Commit();

                            return result;
                        }
                        catch (Exception)
                        {
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while update of system action.", ex);
                throw new NetCimDataAccessException("Error while update of system action.", ex);
            }
        }

        /// <summary>
        /// Deletes a list of system actions.
        /// </summary>
        /// <param name="ids">List of system action identifiers.</param>
        /// <param name="packageIDs">Package identifiers of system actions.</param>
        public void DeleteSystemActions(IEnumerable<int> ids, out List<string> packageIDs)
        {
            // string.Join enumerates ids before the try, so a null ids throws
            // ArgumentNullException unwrapped.
            Log.DebugFormat("Delete system actions '{0}'.", string.Join(",", ids));

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // get system actions
                    List<Entities.SystemAction> systemActions = GetSystemActionEntities(ids, context).ToList();

                    // check if all system actions were found
                    IEnumerable<int> unknownIDs = ids.Except(systemActions.Select(x => x.ID));
                    // Except compares the requested IDs with the rows found. For example,
                    // requesting 1, 2 and 5 when only 1 and 2 exist gives unknown ID 5, and
                    // nothing is deleted. Except also collapses repeated IDs.
                    if (unknownIDs.Any())
                    {
                        string errorMessage = string.Format("Unknown system action identifiers '{0}'.", string.Join(",", unknownIDs));
                        Log.Error(errorMessage);
                        throw new NetCimDataAccessException(errorMessage);
                    }

                    // get package identifiers
                    packageIDs = systemActions.Select(x => x.PackageID).ToList();

                    // delete system actions
                    context.SystemAction.RemoveRange(systemActions);
                    // Unlike AddSystemAction, the number of written rows is not checked here.
                    context.SaveChanges();

                    Log.DebugFormat("{0} system actions were deleted.", systemActions.Count);
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while deleting system actions.", ex);
                throw new NetCimDataAccessException("Error while deleting system actions.", ex);
            }
        }

        /// <summary>
        /// Check system action existence.
        /// </summary>
        /// <param name="id">System action identifier to check.</param>
        /// <returns>True if system action exists.</returns>
        public bool IsSystemActionExisting(int id)
        {
            Log.DebugFormat("Check if system action with id '{0}' exists.", id);

            // A one-element list goes through GetExistingIDs, and exactly one returned ID means
            // the action exists.
            bool result = GetExistingIDs(new List<int> { id }).Count() == 1;
            Log.DebugFormat("System action with id '{0}' {1}.", id, result ? "exists" : "does not exist");

            return result;
        }

        /// <summary>
        /// Check system action existence.
        /// </summary>
        /// <param name="ids">System action identifiers to check.</param>
        /// <param name="unknownSystemActionIDs">Unknown system action identifiers.</param>
        /// <returns>True if all system actions exist.</returns>
        public bool AreSystemActionsExisting(IEnumerable<int> ids, out ICollection<int> unknownSystemActionIDs)
        {
            // Distinct comes first, so repeated IDs such as 3, 3, 4 are counted as 3, 4. Otherwise
            // the count comparison below could never match when IDs repeat.
            ids = ids.Distinct();

            bool result;
            ICollection<int> existingSystemActionIDs = GetExistingIDs(ids);

            // If the counts differ, some IDs are missing. For example, with 3, 4 and 9 requested
            // and only 3 and 4 found, 2 is not equal to 3 and the unknown list is 9.
            if (existingSystemActionIDs.Count == ids.Count())
            {
                Log.Debug("All system actions are existing.");
                result = true;
                // On success the out list is empty, not null.
                unknownSystemActionIDs = new List<int>();
            }
            else
            {
                Log.Debug("Not all system actions are existing.");
                result = false;
                unknownSystemActionIDs = ids.Except(existingSystemActionIDs).ToList();
            }

            return result;
        }

        /// <summary>
        /// Check existance of system action name.
        /// </summary>
        /// <param name="name">System action name.</param>
        /// <param name="idToExclude">System action identifier to exclude from check.</param>
        /// <returns>True if system action name exists.</returns>
        public bool IsSystemActionNameExisting(string name, int? idToExclude = null)
        {
            // Wrapping the optional ID lets one check serve both cases: a new action excludes
            // nothing, and a rename excludes its own row so that its current name does not count.
            List<int> idsToExclude = new List<int>();
            if (idToExclude.HasValue)
            {
                idsToExclude.Add(idToExclude.Value);
            }

            return IsNameExisting(name, idsToExclude);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets a system action entity by id.
        /// </summary>
        /// <param name="id">System action identifier.</param>
        /// <param name="context">Entity context.</param>
        /// <returns>System action entity.</returns>
        private static Entities.SystemAction GetSystemActionEntity(int id, NetCimEntities context)
        {
            // Find looks the row up by primary key. A null result becomes a
            // NetCimDataAccessException, which public callers rethrow without wrapping.
            Entities.SystemAction systemAction = context.SystemAction.Find(id);

            if (systemAction == null)
            {
                string message = string.Format("System action with id '{0}' does not exist.", id);
                Log.Error(message);
                throw new NetCimDataAccessException(message);
            }

            return systemAction;
        }

        /// <summary>
        /// Gets a list of system action entities by ID.
        /// </summary>
        /// <param name="ids">System action identifiers.</param>
        /// <param name="context">Entity context.</param>
        /// <returns>System action entities.</returns>
        private static IEnumerable<Entities.SystemAction> GetSystemActionEntities(IEnumerable<int> ids, NetCimEntities context)
        {
            // The query is deferred. Each caller enumerates it inside its own using block, before
            // the context is disposed.
            return context.SystemAction.Where(systemAction => ids.Contains(systemAction.ID));
        }

        /// <summary>
        /// Gets a list of existing system action identifier.
        /// </summary>
        /// <param name="ids">System action identifiers to check.</param>
        /// <returns>List of existing identifier.</returns>
        private ICollection<int> GetExistingIDs(IEnumerable<int> ids)
        {
            Log.Debug("Check which system action identifiers are existing.");

            try
            {
                // A context is opened for this check alone, separate from whatever the caller does
                // next.
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // get existing identifiers
                    List<int> existingIDs = GetSystemActionEntities(ids, context).Select(x => x.ID).ToList();

                    // ids is enumerated again for the count, so deferred input such as the
                    // Distinct result from AreSystemActionsExisting is evaluated once more.
                    Log.DebugFormat("{0} of {1} system actions are existing.", existingIDs.Count(), ids.Count());

                    return existingIDs;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while checking which system action identifiers are existing.", ex);
                throw new NetCimDataAccessException("Error while checking which system action identifiers are existing.", ex);
            }
        }

        /// <summary>
        /// Check system action name existence.
        /// </summary>
        /// <param name="name">System action name.</param>
        /// <param name="idsToExclude">Ids to exclude from check.</param>
        /// <returns>True if system action name exists.</returns>
        private bool IsNameExisting(string name, IEnumerable<int> idsToExclude)
        {
            // Null and empty names are rejected before the try, so these exceptions reach the
            // caller unwrapped. A whitespace-only name passes both checks.
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (name.Equals(string.Empty))
            {
                throw new ArgumentException("Name cannot be empty.", "name");
            }

            Log.DebugFormat("Validate uniqueness of system action name '{0}'.", name);

            try
            {
                using (NetCimEntities context = Entities.EntitiesFactory.CreateNetCimEntities())
                {
                    // Any match among rows whose IDs are not excluded means the name is taken. A
                    // row that is excluded and carries the same name does not count.
                    bool result = context.SystemAction.Where(x => !idsToExclude.Contains(x.ID) && x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)).Count() > 0;
                    Log.DebugFormat("System action with name '{0}' does {1} exist.", name, result ? "already" : "not");

                    return result;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while validating uniqueness of system action name.", ex);
                throw new NetCimDataAccessException("Error while validating uniqueness of system action name.", ex);
            }
        }

        #endregion
    }
}
