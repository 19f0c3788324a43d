/*
 * Reads and writes deployment actions, opening a new Entity Framework context for each call and
 * converting entities with DeploymentActionBuilder. Listing builds dynamic LINQ filter and order
 * strings through DeploymentActionListingHelper. Lookups by ID go through
 * GetDeploymentActionEntity, which throws when the action is missing. Methods that open a context
 * log failures and wrap unexpected exceptions in NetCimDataAccessException; where a separate catch
 * exists, their own NetCimDataAccessException passes through unchanged. Updates run the entity
 * save and a stored procedure in one database transaction, and deletes check every ID before
 * removing any.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic.Core;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.DeploymentActionManagement;
using Velvenor.NetCim6.Entities;
using DeploymentAction = Velvenor.NetCim6.Common.DeploymentActionManagement.DeploymentAction;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// The data access for deployment actions (the Action entity).
    /// </summary>
    internal class DeploymentActionDataAccess : IDeploymentActionDataAccess
    {
        #region Fields

        /// <summary>
        /// One logger per class, named after the declaring type found by reflection, so renaming
        /// the class renames its log category.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns one page of actions plus two counts: NumItemsTotal is every action in the table
        /// and NumItemsFiltered those matching the filter, so a client can page with skip and take.
        /// </summary>
        public ListResult<DeploymentAction> ListDeploymentActions(DeploymentActionFilter filter = null, IEnumerable<OrderDefinition<DeploymentActionPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            Log.Debug("List deployment actions.");

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    IQueryable<Entities.Action> actionQuery = null;
                    // Both strings are dynamic LINQ; a null or empty condition string takes the
                    // unfiltered branch below.
                    string filterCondition = DeploymentActionListingHelper.Instance.CreateConditionString(filter);
                    string orderDefinition = DeploymentActionListingHelper.Instance.CreateOrderingString(orderDefinitions);
                    int numItemsTotal = 0;
                    int numItemsFiltered = 0;

                    if (!string.IsNullOrEmpty(filterCondition))
                    {
                        // The condition names Action and ActionAssignment, so it runs over a left
                        // join; the matching action IDs then select the actions to sort and page.
                        var assignList = from action in context.Action
                                         from actionAssignment in context.ActionAssignment.Where(x => x.ActionID == action.ID).DefaultIfEmpty()
                                         select new { Action = action, ActionAssignment = actionAssignment };
                        // The left join repeats an action once per assignment, so Distinct is
                        // needed: action 5 assigned to sequences 1 and 2 yields two matching rows
                        // but one ID. DefaultIfEmpty keeps actions with no assignment, with
                        // ActionAssignment null, so conditions on Action alone still reach them.
                        var actionIDs = assignList.Where(filterCondition).Select(x => x.Action.ID).Distinct();

                        // actionIDs is still an IQueryable, so Contains becomes a subquery in the
                        // same SQL statement rather than a list loaded into memory.
                        actionQuery = context.Action.Where(x => actionIDs.Contains(x.ID)).OrderBy(orderDefinition);
                        // The total ignores the filter and counts the whole table.
                        numItemsTotal = context.Action.Count();
                        numItemsFiltered = actionQuery.Count();
                    }
                    else
                    {
                        actionQuery = context.Action.OrderBy(orderDefinition);
                        // Without a filter the total and the filtered count are the same number,
                        // read with one query.
                        numItemsTotal = actionQuery.Count();
                        numItemsFiltered = numItemsTotal;
                    }

                    // Package and ActionAssignment are loaded with the page because the builder
                    // reads both. The first ToList ends the database query, so the builder, whose
                    // method calls LINQ to Entities cannot translate, runs in memory on at most
                    // take rows.
                    List<DeploymentAction> deploymentActions = actionQuery.Include(x => x.Package).Include(x => x.ActionAssignment).Skip(skip).Take(take).ToList()
                        .Select(x => DeploymentActionBuilder.CreateDeploymentAction(x)).ToList();

                    Log.DebugFormat("{0} deployment actions listed.", deploymentActions.Count);

                    return new ListResult<DeploymentAction>()
                    {
                        Items = deploymentActions,
                        NumItemsTotal = numItemsTotal,
                        NumItemsFiltered = numItemsFiltered
                    };
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while reading deployment actions.", ex);
                // Any failure, including a filter or order string that dynamic LINQ cannot parse,
                // surfaces as NetCimDataAccessException with the original as inner exception.
                throw new NetCimDataAccessException("Error while reading deployment actions.", ex);
            }
        }

        /// <summary>
        /// Converts the entity inside the using block, so the context is still open while the
        /// builder reads the entity's package, assignments and distribution state.
        /// </summary>
        public DeploymentAction GetDeploymentAction(int id)
        {
            Log.Debug("Get deployment action.");

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    return DeploymentActionBuilder.CreateDeploymentAction(GetDeploymentActionEntity(id, context));
                }
            }
            catch (NetCimDataAccessException)
            {
                // The not-found exception from GetDeploymentActionEntity passes through unwrapped,
                // so callers see its message directly.
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while reading deployment action.", ex);
                throw new NetCimDataAccessException("Error while reading deployment action.", ex);
            }
        }

        public int AddDeploymentAction(IDeploymentActionAttributes attributes, string packageID)
        {
            // A null attributes argument throws ArgumentNullException before any context is
            // opened.
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            Log.DebugFormat("Add new deployment action. Name: '{0}'", attributes.Name);

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    Entities.Action actionEntity = DeploymentActionBuilder.CreateDeploymentActionEntity(attributes, packageID);
                    context.Action.Add(actionEntity);

                    // SaveChanges returns the number of written rows, so zero means nothing was
                    // inserted. This exception is thrown inside the try, so the catch below wraps
                    // it in a second NetCimDataAccessException.
                    if (context.SaveChanges() <= 0)
                    {
                        throw new NetCimDataAccessException("Number of written objects must be greater than 0.");
                    }

                    Log.DebugFormat("Deployment action added. ID: '{0}', Name: '{1}'", actionEntity.ID, actionEntity.Name);
                    // ID is read after SaveChanges because the builder leaves it unset.
                    return actionEntity.ID;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while adding deployment action.", ex);
                throw new NetCimDataAccessException("Error while adding deployment action.", ex);
            }
        }

        /// <summary>
        /// A written change marks the hosts whose sequences run this action as config changed, in
        /// the same transaction.
        /// </summary>
        public bool UpdateDeploymentAction(int id, IDeploymentActionAttributes attributes)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            Log.DebugFormat("Update deployment action. Name: '{0}'", attributes.Name);

            try
            {
                // The transaction spans the entity save and the stored procedure, so the change
                // and its follow-up are committed together or not at all.
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                using (var transaction = context.Database.BeginTransaction())
                {
                    try
                    {
                        // Loads the tracked entity. An unknown ID throws
                        // NetCimDataAccessException, which the inner catch rolls back and the
                        // outer catch rethrows unwrapped.
                        Entities.Action action = GetDeploymentActionEntity(id, context);

                        action.Name = attributes.Name;
                        action.Description = attributes.Description;
                        action.RebootAfterExecution = attributes.RebootAfterExecution;
                        action.PowerShellCodeBlock = attributes.PowerShellCodeBlock;

                        // When the assigned values equal the stored ones, change tracking finds
                        // nothing modified and SaveChanges returns 0. The method then returns
                        // false and skips the procedure.
                        bool result = context.SaveChanges() > 0;
                        if (result)
                        {
                            // The action ID is passed to the procedure as a one-element identifier
                            // list.
                            context.Database.ExecuteStoredProcedureWithIdentifierListParameter("OnActionConfigChanged", id);
                        }
                        // Commit runs only after both steps succeed; leaving the block without it
                        // disposes the transaction uncommitted.
                        transaction.Commit();
                        return result;
                    }
                    catch (Exception)
                    {
                        // Rolling back also undoes the already saved entity change when the
                        // procedure fails; the exception then continues to the outer handlers.
                        transaction.Rollback();
                        throw;
                    }
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while update of deployment action.", ex);
                throw new NetCimDataAccessException("Error while update of deployment action.", ex);
            }
        }

        /// <summary>
        /// Deletes all or nothing: an unknown ID aborts before anything is removed.
        /// </summary>
        public void DeleteDeploymentAction(IEnumerable<int> ids, out List<string> packageIDs)
        {
            // ids is enumerated several times: for this log line, the query and the unknown-ID
            // check.
            Log.DebugFormat("Delete deployment actions '{0}'.", string.Join(",", ids));

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // Contains over the ID list becomes an IN condition in SQL, so duplicate IDs
                    // load each action once.
                    List<Entities.Action> actions = context.Action.Where(x => ids.Contains(x.ID)).ToList();

                    // Except also drops duplicates: ids 2, 2, 8 with only action 2 stored report
                    // '8' once. Empty ids find nothing unknown, delete nothing and return an empty
                    // packageIDs list.
                    IEnumerable<int> unknownIDs = ids.Except(actions.Select(x => x.ID));
                    if (unknownIDs.Any())
                    {
                        string errorMessage = string.Format("Unknown deployment action identifiers '{0}'.", string.Join(",", unknownIDs));
                        Log.Error(errorMessage);
                        throw new NetCimDataAccessException(errorMessage);
                    }

                    // The package IDs of the deleted actions go back through the out parameter.
                    // They are read before RemoveRange, in the order the actions were loaded.
                    packageIDs = actions.Select(x => x.PackageID).ToList();
                    context.Action.RemoveRange(actions);
                    // All removals are written by one SaveChanges call, which Entity Framework
                    // runs in a single transaction.
                    context.SaveChanges();

                    Log.DebugFormat("{0} deployment actions were deleted.", actions.Count);
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while deleting deployment actions.", ex);
                throw new NetCimDataAccessException("Error while deleting deployment actions.", ex);
            }
        }

        /// <summary>
        /// Delegates to the batch check with one ID and discards the unknown-ID list.
        /// </summary>
        public bool DeploymentActionExists(int id)
        {
            ICollection<int> unknownIDs;
            return DeploymentActionsExist(new[] { id }, out unknownIDs);
        }

        public bool DeploymentActionsExist(IEnumerable<int> ids, out ICollection<int> unknownDeploymentActionIDs)
        {
            // Deduplicating first means the out list names each missing ID once, and ToList fixes
            // the input so the query and Except read the same values. A null ids throws
            // ArgumentNullException here, outside the try, so it is not wrapped.
            ids = ids.Distinct().ToList();

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    List<int> existingIDs = context.Action.Where(x => ids.Contains(x.ID)).Select(x => x.ID).ToList();
                    unknownDeploymentActionIDs = ids.Except(existingIDs).ToList();
                    // Example: ids 3, 3, 7 with only action 3 stored give unknown IDs [7] and
                    // false. An empty list gives an empty out list and true.
                    return unknownDeploymentActionIDs.Count == 0;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while checking which deployment action identifiers are existing.", ex);
                throw new NetCimDataAccessException("Error while checking which deployment action identifiers are existing.", ex);
            }
        }

        /// <summary>
        /// The name is compared ignoring case; idToExclude lets an update keep its own name.
        /// </summary>
        public bool DeploymentActionNameExists(string name, int? idToExclude = null)
        {
            // Null or empty names throw, but a whitespace-only name is still checked against the
            // table.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Name cannot be empty.", "name");
            }

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // With idToExclude null no action is excluded, so every stored name counts.
                    return context.Action.Any(x => x.ID != idToExclude && x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while validating uniqueness of deployment action name.", ex);
                throw new NetCimDataAccessException("Error while validating uniqueness of deployment action name.", ex);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Shared by the get and update paths, so both report a missing ID with the same exception
        /// and log entry.
        /// </summary>
        private static Entities.Action GetDeploymentActionEntity(int id, NetCimEntities context)
        {
            // Find returns an entity this context already tracks before querying the database, and
            // the result stays tracked, which the update relies on to detect changed values.
            Entities.Action action = context.Action.Find(id);

            if (action == null)
            {
                string message = string.Format("Deployment action with id '{0}' does not exist.", id);
                Log.Error(message);
                throw new NetCimDataAccessException(message);
            }

            return action;
        }

        #endregion
    }
}
