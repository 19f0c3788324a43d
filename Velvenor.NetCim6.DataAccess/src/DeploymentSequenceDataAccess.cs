using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic.Core;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.DeploymentSequenceManagement;
using Velvenor.NetCim6.Entities;
using DeploymentSequence = Velvenor.NetCim6.Common.DeploymentSequenceManagement.DeploymentSequence;
using Option = Velvenor.NetCim6.Common.DeploymentSequenceManagement.Option;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// The data access for deployment sequences.
    /// </summary>
    internal class DeploymentSequenceDataAccess : IDeploymentSequenceDataAccess
    {
        #region Member Variables

        /// <summary>
        /// Logger object.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The reader to determine the rights of the current user.
        /// </summary>
        private readonly IRuntimePermissionReader permissionReader;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the DeploymentSequenceDataAccess class.
        /// </summary>
        /// <param name="permissionReader">The reader to determine the rights of the current user.</param>
        public DeploymentSequenceDataAccess(IRuntimePermissionReader permissionReader)
        {
            this.permissionReader = permissionReader;
        }

        #endregion

        #region IDeploymentSequenceDataAccess Members

        #region IDeploymentSequenceReader Members

        /// <summary>
        /// Get a list of deployment sequences that are filtered by the given filter and ordered by the given
        /// order definitions.
        /// </summary>
        /// <param name="filter">The filter for the deployment sequences that should be retrieved - may be null.</param>
        /// <param name="orderDefinitions">The order definitions to apply - may be null.</param>
        /// <param name="skip">The number of deployment sequences to skip.</param>
        /// <param name="take">The number of deployment sequences to retrieve.</param>
        /// <returns>A list of deployment sequences.</returns>
        public ListResult<DeploymentSequence> ListDeploymentSequences(DeploymentSequenceFilter filter = null, IEnumerable<OrderDefinition<DeploymentSequencePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            Log.Debug("List deployment sequences.");
            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    IQueryable<Entities.DeploymentSequence> filteredList = null;
                    string whereString = DeploymentSequenceListingHelper.Instance.CreateConditionString(filter);
                    string orderByString = DeploymentSequenceListingHelper.Instance.CreateOrderingString(orderDefinitions);
                    int numDeploymentSequencesTotal = 0;
                    int numDeploymentSequencesFiltered = 0;
                    if (!string.IsNullOrEmpty(whereString))
                    {
                        // Left joins give one row per combination of action assignment and host
                        // group assignment, and a sequence with neither still appears once. The
                        // dynamic condition string can therefore refer to either joined table.
                        var assignList = from deploymentSequence in context.DeploymentSequence
                            from actionAssignment in context.ActionAssignment.Where(x => x.DeploymentSequenceID == deploymentSequence.ID).DefaultIfEmpty()
                            from deploymentSequenceAssignment in context.DeploymentSequenceAssignment.Where(x => x.DeploymentSequenceID == deploymentSequence.ID).DefaultIfEmpty()
                            select new
                            {
                                DeploymentSequence = deploymentSequence,
                                ActionAssignment = actionAssignment,
                                DeploymentSequenceAssignment = deploymentSequenceAssignment
                            };

                        var filteredAssignList = assignList.Where(whereString);

                        // Distinct IDs are needed because the joins repeat a sequence once per
                        // matching assignment row. Sorting and paging are then applied to the
                        // sequences themselves.
                        var sequenceIDs = filteredAssignList.Select(x => x.DeploymentSequence.ID).Distinct();

                        filteredList = context.DeploymentSequence.Where(x => sequenceIDs.Contains(x.ID)).OrderBy(orderByString);
                        // The total ignores the filter, while the filtered count is taken before
                        // paging.
                        numDeploymentSequencesTotal = context.DeploymentSequence.Count();
                        numDeploymentSequencesFiltered = filteredList.Count();
                    }
                    else
                    {
                        filteredList = context.DeploymentSequence.OrderBy(orderByString);
                        numDeploymentSequencesTotal = filteredList.Count();
                        numDeploymentSequencesFiltered = numDeploymentSequencesTotal;
                    }

                    // Skip and Take run on the ordered query, so paging depends on the ordering
                    // string from the helper.
                    var entities = filteredList.Include(x => x.ActionAssignment).Include(x => x.Variable.Select(y => y.Option)).Skip(skip).Take(take).ToList();

                    var ids = entities.Select(ds => ds.ID);

                    // Only host groups the current user may access are counted, so the assignment
                    // count can be lower than the number of stored assignments.
                    var hostgroups = permissionReader.GetAccessibleHostGroups(context);

                    // One query fetches the visible assignments for the whole page and they are
                    // counted per sequence in memory, which avoids one query per sequence.
                    var assignments = (from hostGroup in hostgroups
                        join assignment in context.DeploymentSequenceAssignment on hostGroup.ID equals assignment.HostGroupID
                        select new {hostGroup, assignment}).Where(x => ids.Contains(x.assignment.DeploymentSequenceID))
                        .Select(x => x.assignment).ToList();

                    var result = entities.Select(x => (DeploymentSequenceBuilder.CreateDeploymentSequence(x,
                        assignments.Count(ass => ass.DeploymentSequenceID == x.ID)))).ToList();

                    Log.DebugFormat("{0} deployment sequences listed.", result.Count);
                    return new ListResult<DeploymentSequence>()
                    {
                        Items = result,
                        NumItemsTotal = numDeploymentSequencesTotal,
                        NumItemsFiltered = numDeploymentSequencesFiltered
                    };
                }
            }
            catch (Exception e)
            {
                Log.Error("Error while reading deployment sequences.", e);
                throw new NetCimDataAccessException("Error while reading deployment sequences.", e);
            }
        }

        /// <summary>
        /// Reads a deployment sequence from the data source.
        /// </summary>
        /// <param name="id">The deployment sequence identifier.</param>
        /// <returns>The deployment sequence.</returns>
        public DeploymentSequence GetDeploymentSequence(int id)
        {
            Log.Debug("Get deployment sequence.");
            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    // Throws NetCimDataAccessException for an unknown id, which the first catch
                    // passes on unwrapped.
                    var entity = GetDeploymentSequenceEntity(id, context);
                    var hostgroups = permissionReader.GetAccessibleHostGroups(context);

                    var assignments = (from hostGroup in hostgroups
                        join assignment in context.DeploymentSequenceAssignment on hostGroup.ID equals assignment.HostGroupID
                        select new {hostGroup, assignment}).Where(x => x.assignment.DeploymentSequenceID == id)
                        .Select(x => x.assignment).Count();

                    return DeploymentSequenceBuilder.CreateDeploymentSequence(entity, assignments);
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error("Error while reading deployment sequence.", e);
                throw new NetCimDataAccessException("Error while reading deployment sequence.", e);
            }
        }

        #endregion

        #region IDeploymentSequenceWriter Members

        /// <summary>
        /// Add a new deployment sequence to the data source.
        /// </summary>
        /// <param name="attributes">The attributes of the deployment sequence.</param>
        /// <returns>The deployment sequence id.</returns>
        public int AddDeploymentSequence(IDeploymentSequenceAttributes attributes)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            Log.DebugFormat("Add new deployment sequence. Name: '{0}'", attributes.Name);
            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    var entity = DeploymentSequenceBuilder.CreateDeploymentSequenceEntity(attributes);
                    context.DeploymentSequence.Add(entity);
                    // Zero written rows is treated as a failure. Since the catch below wraps
                    // everything, this exception reaches callers wrapped a second time.
                    if (context.SaveChanges() <= 0)
                    {
                        throw new NetCimDataAccessException("Number of written objects must be greater than 0.");
                    }

                    Log.DebugFormat("Deployment sequence added. ID: '{0}', Name: '{1}'", entity.ID, entity.Name);
                    // The ID is filled in by SaveChanges from the generated key.
                    return entity.ID;
                }
            }
            catch (Exception e)
            {
                Log.Error("Error while adding deployment sequences.", e);
                throw new NetCimDataAccessException("Error while adding deployment sequences.", e);
            }
        }

        /// <summary>
        /// Updates the deployment sequence in the data source.
        /// </summary>
        /// <param name="id">The id of the deployment sequence to update.</param>
        /// <param name="attributes">The attributes of the deployment sequence.</param>
        /// <returns>true if update was successful, otherwise false.</returns>
        public bool UpdateDeploymentSequence(int id, IDeploymentSequenceAttributes attributes)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            Log.DebugFormat("Update deployment sequence. Name: '{0}'", attributes.Name);
            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                using (var dbContextTransaction = context.Database.BeginTransaction())
                {
                    try
                    {
                        // A leading XML declaration is removed, for example '<?xml
                        // version="1.0"?><unattend/>' becomes '<unattend/>'. Leading whitespace is
                        // only ignored for the check; the cut is made at the first "?>" in the
                        // original text.
                        string unattendXml = attributes.UnattendXml; 
                        if (attributes.UnattendXml != null && attributes.UnattendXml.Trim().StartsWith("<?xml"))
                        {
                            unattendXml = unattendXml.Substring(unattendXml.IndexOf("?>")+2);
                        }

                        var entity = GetDeploymentSequenceEntity(id, context);
                        entity.VirtualOSVersionID = attributes.VirtualOSVersionID;
                        entity.Name = attributes.Name;
                        entity.Description = string.IsNullOrWhiteSpace(attributes.Description) ? null : attributes.Description;
                        entity.UnattendXml = unattendXml;
                        UpdateVariables(entity.ID, attributes.Variables, context);
                        UpdateActionAssignments(entity.ID, attributes.DeploymentActionIDs, context);

                        // The stored procedure runs only when at least one row was written, and
                        // inside the same transaction, so it is rolled back together with the
                        // update if anything fails.
                        bool result = context.SaveChanges() > 0;
                        if (result)
                        {
                            context.Database.ExecuteStoredProcedureWithIdentifierListParameter("OnDeploymentSequenceConfigChanged", id);
                        }
                        dbContextTransaction.Commit();
                        return result;
                    }
                    catch (Exception)
                    {
                        // Rolling back here undoes the saved changes and the stored procedure call
                        // before the exception is passed to the outer handlers.
                        dbContextTransaction.Rollback();
                        throw;
                    }
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error("Error while update of deployment sequence.", e);
                throw new NetCimDataAccessException("Error while update of deployment sequence.", e);
            }
        }

        /// <summary>
        /// Deletes the deployment sequence from the data source.<br/>
        /// The action assignments and the variables will explicitly be deleted by this method.
        /// </summary>
        /// <param name="id">The id of the deployment sequence.</param>
        public void DeleteDeploymentSequence(int id)
        {
            Log.DebugFormat("Delete deployment sequence with id '{0}'.", id);
            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    var entity = GetDeploymentSequenceEntity(id, context);
                    // Empty lists make the remove helpers select every assignment, variable, value
                    // and option of this sequence, so children are deleted before the parent.
                    RemoveActionAssignments(entity.ID, new List<int>(), context);
                    RemoveVariables(entity.ID, new UniqueNamingList<AbstractVariable>(), context);
                    context.DeploymentSequence.Remove(entity);
                    context.SaveChanges();
                    Log.DebugFormat("Deployment sequence '{0}' was deleted", entity.Name);
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error("Error while deleting deployment sequence.", e);
                throw new NetCimDataAccessException("Error while deleting deployment sequence.", e);
            }
        }

        #endregion

        #region IDeploymentSequenceValidator Members

        /// <summary>
        /// Checks if the given deployment sequence exists.
        /// </summary>
        /// <param name="id">The id of the deployment sequence.</param>
        /// <returns>True if the deployment sequence exists, otherwise false.</returns>
        public bool DeploymentSequenceExists(int id)
        {
            Log.DebugFormat("Check if deployment sequence with id '{0}' exists.", id);
            // The check is true only when exactly one matching ID is found.
            bool result = GetExistingIDs(new[] { id }).Count() == 1;
            Log.DebugFormat("Deployment sequence with id '{0}' {1}.", id, result ? "exists" : "does not exist");
            return result;
        }

        /// <summary>
        /// Checks if the given deployment sequences exist.
        /// </summary>
        /// <param name="ids">The ids of the deployment sequences to check.</param>
        /// <param name="unknownDeploymentSequenceIDs">The ids of the deployment sequences which are unknown.</param>
        /// <returns>True if the deployment sequences exist, otherwise false.</returns>
        public bool DeploymentSequencesExist(IEnumerable<int> ids, out ICollection<int> unknownDeploymentSequenceIDs)
        {
            // Duplicates are dropped so that the count comparison with the known IDs is valid; for
            // example [3, 3, 5] with both existing gives 2 == 2.
            ids = ids.Distinct();
            bool result;
            ICollection<int> knownDeploymentSequenceIDs = GetExistingIDs(ids);
            if (knownDeploymentSequenceIDs.Count == ids.Count())
            {
                Log.Debug("All deployment sequences are existing.");
                result = true;
                unknownDeploymentSequenceIDs = new List<int>();
            }
            else
            {
                Log.Debug("Not all deployment sequences are existing.");
                result = false;
                unknownDeploymentSequenceIDs = ids.Except(knownDeploymentSequenceIDs).ToList();
            }
            
            return result;
        }

        /// <summary>
        /// Checks if the name of a deployment sequence is already used by another deployment sequence.
        /// </summary>
        /// <param name="name">The deployment sequence name.</param>
        /// <param name="idToExclude">The deployment sequence id to exclude from check.</param>
        /// <returns>True if the deployment sequence name is already used, otherwise false.</returns>
        public bool DeploymentSequenceNameExists(string name, int? idToExclude = null)
        {
            // Without an id to exclude, the name is checked against every sequence.
            List<int> ids = new List<int>();
            if (idToExclude.HasValue)
            {
                ids.Add(idToExclude.Value);
            }
            
            return IsNameExisting(name, ids);
        }

        /// <summary>
        /// Check if all deployment sequences are assigned to all hosts.
        /// </summary>
        /// <param name="deploymentSequenceIDs">The ids of the deployment sequence.</param>
        /// <param name="hostIDs">The ids of the hosts.</param>
        /// <param name="notExistingAssignments">Contains the not existing assignments.</param>
        /// <returns>True if all deployment sequences are assigned to all hosts, otherwise false.</returns>
        public bool AreDeploymentSequencesAssignedToHosts(IEnumerable<int> deploymentSequenceIDs, IEnumerable<int> hostIDs, out IEnumerable<Tuple<int, int>> notExistingAssignments)
        {
            Log.Debug("Check if all defined deployment sequences are assigned to all defined hosts.");
            List<Tuple<int, int>> assignmentsToCreate = new List<Tuple<int, int>>();
            // The out list is assigned before the query so callers always get a collection, and it
            // stays empty when true is returned.
            notExistingAssignments = assignmentsToCreate;
            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    //query which combinations of deployment sequences and hosts already exist
                    var result =
                        (from hostID in hostIDs
                        join host in context.Host on hostID equals host.ID
                        join assignment in context.DeploymentSequenceAssignment on host.HostGroupID equals assignment.HostGroupID
                        join deploymentSequenceID in deploymentSequenceIDs on assignment.DeploymentSequenceID equals deploymentSequenceID
                        select new { HostID = hostID, DeploymentSequenceID = assignment.DeploymentSequenceID }).Distinct();
                    // Every host must be combined with every sequence; for example 2 hosts and 3
                    // sequences need 6 distinct pairs. This assumes both inputs hold no duplicate
                    // IDs, otherwise the expected product is too large.
                    if (result.Count() == hostIDs.Count() * deploymentSequenceIDs.Count())
                    {
                        //nothing has to be inserted, all combinations are existing
                        return true;
                    }
                    // Each missing pair is reported as (sequence id, host id), in that order. Note
                    // that the Any call checks against the query again for each pair.
                    foreach (var hostID in hostIDs)
                    {
                        foreach (var deploymentSequenceID in deploymentSequenceIDs)
                        {
                            if (!result.Any(x => x.HostID == hostID && x.DeploymentSequenceID == deploymentSequenceID))
                            {
                                Log.DebugFormat("Deployment sequence with id '{0}' is not assigned to host with id '{1}'", deploymentSequenceID, hostID);
                                assignmentsToCreate.Add(new Tuple<int, int>(deploymentSequenceID, hostID));
                            }
                                
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Error while checking if all defined deployment sequences are assigned to all defined hosts.", e);
                throw new NetCimDataAccessException("Error while checking if all defined deployment sequences are assigned to all defined hosts.", e);
            }

            return false;
        }

        #endregion
        #endregion

        #region Private Methods

        /// <summary>
        /// Get the deployment sequence.
        /// </summary>
        /// <param name="id">The id of the deployment sequence.</param>
        /// <param name="context">The entity framework context.</param>
        /// <returns>The deployment sequence.</returns>
        private static Entities.DeploymentSequence GetDeploymentSequenceEntity(int id, NetCimEntities context)
        {
            // Find returns an entity already tracked by this context without going to the
            // database.
            var entity = context.DeploymentSequence.Find(id);
            if (entity == null)
            {
                string message = string.Format("Deployment sequence with id '{0}' does not exist.", id);
                Log.Error(message);
                throw new NetCimDataAccessException(message);
            }
            return entity;
        }

        /// <summary>
        /// Updates the variables of the given deployment sequence.
        /// </summary>
        /// <param name="deploymentSequenceID">The id of the deployment sequence.</param>
        /// <param name="variablesToSave">The variables.</param>
        /// <param name="context">The deployment sequence scripts context.</param>
        private static void UpdateVariables(int deploymentSequenceID, UniqueNamingList<AbstractVariable> variablesToSave, NetCimEntities context)
        {
            // Removal runs first so that the lookups below only find variables that are kept. Sort
            // order follows the position in the new list, starting at 0.
            RemoveVariables(deploymentSequenceID, variablesToSave, context);
            int sortOrder = 0;
            foreach (var varToSave in variablesToSave)
            {
                // A variable is matched on id and on type together. If the type changed,
                // RemoveVariables has already deleted the old row, and a new one is created below.
                var var = context.Variable.Where(x => x.DeploymentSequenceID == deploymentSequenceID && x.ID == varToSave.ID && x.Type == (int)varToSave.VariableType).FirstOrDefault();
                if (var != null)
                {
                    string value = string.IsNullOrEmpty(varToSave.StringValue) ? null : varToSave.StringValue;

                    // update single value variable
                    if (varToSave.VariableType == VariableType.Option)
                    {
                        // Option variables store no single value; their choices live in the option
                        // rows instead.
                        value = null;
                        // update options
                        UpdateVariableOptions(var.ID, ((OptionVariable)varToSave).Options, context);
                    }

                    var.Name = varToSave.Name;
                    var.DisplayName = varToSave.DisplayName;
                    var.Description = string.IsNullOrWhiteSpace(varToSave.Description) ? null : varToSave.Description;
                    var.Value = value;
                    var.SortOrder = sortOrder;
                }
                else
                {
                    var variable = VariableBuilder.CreateVariableEntity(varToSave, sortOrder);
                    variable.DeploymentSequenceID = deploymentSequenceID;
                    context.Variable.Add(variable);
                }
                sortOrder++;
            }
        }

        /// <summary>
        /// Remove the variables that do not appear in the given variable list.
        /// </summary>
        /// <param name="deploymentSequenceID">The id of the deployment sequence.</param>
        /// <param name="variablesToSave">The variables.</param>
        /// <param name="context">The deployment sequence scripts context.</param>
        private static void RemoveVariables(int deploymentSequenceID, UniqueNamingList<AbstractVariable> variablesToSave, NetCimEntities context)
        {
            // A variable survives only if the new list holds one with the same id and the same
            // type. An empty list removes all variables, which is how the delete method uses it.
            Func<Variable, bool> isVariableRemoved =
                variable =>
                    !variablesToSave.Any(x => x.ID == variable.ID && (int)x.VariableType == variable.Type);

            var variablesToRemove = context.Variable.Where(x => x.DeploymentSequenceID == deploymentSequenceID).ToList().Where(x => isVariableRemoved(x));
            var idsToRemove = variablesToRemove.Select(x => x.ID);
            // Values and options are removed together with their variables so that no rows are
            // left pointing at a removed variable.
            var valuesToRemove = context.VariableValue.Where(x => idsToRemove.Contains(x.VariableID));
            var optionsToRemove = context.Option.Where(x => idsToRemove.Contains(x.VariableID));

            context.VariableValue.RemoveRange(valuesToRemove);
            context.Option.RemoveRange(optionsToRemove);
            context.Variable.RemoveRange(variablesToRemove);
        }

        /// <summary>
        /// Updates the options of the given database variable.
        /// </summary>
        /// <param name="variableID">The id of the variable.</param>
        /// <param name="newOptions">The new options.</param>
        /// <param name="context">The deployment context.</param>
        private static void UpdateVariableOptions(int variableID, UniqueNamingList<Option> newOptions, NetCimEntities context)
        {
            // Removal runs first so the case-insensitive name lookups below only find options that
            // are kept.
            RemoveVariableOptions(variableID, newOptions, context);
            int sortOrder = 0;
            foreach (var option in newOptions)
            {
                // Options are matched by name ignoring case, not by id, so renaming an option only
                // in letter case updates it in place while any other rename deletes the old option
                // and its values and creates a new one.
                var entity = context.Option.Where(x => x.VariableID == variableID && x.Name.Equals(option.Name, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                if (entity != null)
                {
                    //update option
                    entity.Name = option.Name;
                    entity.DisplayName = option.DisplayName;
                    entity.SortOrder = sortOrder;
                    entity.IsDefault = option.IsDefault;
                }
                else
                {
                    //create an new option
                    var newOption = VariableBuilder.CreateOptionEntity(option, sortOrder);
                    newOption.VariableID = variableID;
                    context.Option.Add(newOption);
                }
                sortOrder++;
            }
        }

        /// <summary>
        /// Removes the variable options of the given variable that do not appear in the new options list.
        /// </summary>
        /// <param name="variableID">The id of the variable.</param>
        /// <param name="optionsToSave">The option values.</param>
        /// <param name="context">The deployment context.</param>
        private static void RemoveVariableOptions(int variableID, UniqueNamingList<Option> optionsToSave, NetCimEntities context)
        {
            Func<Entities.Option, bool> isOptionRemoved =
                option =>
                    !optionsToSave.Any(x => x.Name.Equals(option.Name, StringComparison.InvariantCultureIgnoreCase));

            // Loaded into memory first because the removal predicate is a plain delegate that
            // Entity Framework cannot translate to SQL.
            var optionsToRemove = context.Option.Where(x => x.VariableID == variableID).ToList().Where(x => isOptionRemoved(x));

            // Stored variable values that name a removed option are deleted with it, matched
            // case-insensitively on the option name. Values naming an option that is kept stay
            // untouched.
            Func<VariableValue, bool> isValueRemoved =
                value =>
                    optionsToRemove.Any(x => x.Name.Equals(value.Value, StringComparison.InvariantCultureIgnoreCase));

            var valuesToRemove = context.VariableValue.Where(x => x.VariableID == variableID).ToList().Where(x => isValueRemoved(x));

            context.VariableValue.RemoveRange(valuesToRemove);
            context.Option.RemoveRange(optionsToRemove);
        }

        /// <summary>
        /// Updates the action assignments of a deployment sequence. 
        /// </summary>
        /// <param name="deploymentSequenceID">The id of the deployment sequence.</param>
        /// <param name="actionIDs">The ids of the actions.</param>
        /// <param name="context">The deployment context.</param>
        private static void UpdateActionAssignments(int deploymentSequenceID, IList<int> actionIDs, NetCimEntities context)
        {
            RemoveActionAssignments(deploymentSequenceID, actionIDs, context);
            int sequenceOrder = 0;
            foreach (var actionID in actionIDs)
            {
                // A row is added only where no assignment with this action and this position
                // exists. Rows that survived the removal step already match, so each position ends
                // up with exactly one assignment.
                if (context.ActionAssignment.Where(x => x.DeploymentSequenceID == deploymentSequenceID && x.ActionID == actionID && x.SequenceOrder == sequenceOrder).FirstOrDefault() == null)
                {
                    var actionAssignment = DeploymentSequenceBuilder.CreateActionAssignmentEntity(actionID, sequenceOrder);
                    actionAssignment.DeploymentSequenceID = deploymentSequenceID;
                    context.ActionAssignment.Add(actionAssignment);
                }

                sequenceOrder++;
            }
        }

        /// <summary>
        /// Removes all action assignments of a deployment sequences, which do not appear in the new action list. 
        /// </summary>
        /// <param name="deploymentSequenceID">The id of the deployment sequence.</param>
        /// <param name="actionIDs">The ids of the actions.</param>
        /// <param name="context">The deployment context.</param>
        private static void RemoveActionAssignments(int deploymentSequenceID, IList<int> actionIDs, NetCimEntities context)
        {
            // An assignment is kept only if the same action already sits at the same position in
            // the new list, so moving an action deletes its old row and re-adds it at the new
            // position. An empty list removes every assignment, which is how the delete method
            // uses it.
            Func<ActionAssignment, bool> isActionAssignmentRemoved =
                entity =>
                    entity.SequenceOrder < 0 ||
                    entity.SequenceOrder >= actionIDs.Count ||
                    actionIDs[entity.SequenceOrder] != entity.ActionID;

            var assignmentsToRemove = context.ActionAssignment.Where(x => x.DeploymentSequenceID == deploymentSequenceID).ToList().Where(x => isActionAssignmentRemoved(x));
            context.ActionAssignment.RemoveRange(assignmentsToRemove);
        }

        /// <summary>
        /// Get all ids of the given list of ids which are existing.
        /// </summary>
        /// <param name="ids">The ids to check.</param>
        /// <returns>The ids of all existing deployment sequence scripts.</returns>
        private ICollection<int> GetExistingIDs(IEnumerable<int> ids)
        {
            Log.Debug("Check which deployment sequence ids are existing.");
            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    // Joining the given IDs against the table returns only those that exist; the
                    // resulting list can be smaller than the input.
                    var existingIdQueryable = from id in ids
                                              join deploymentSequence in context.DeploymentSequence on id equals deploymentSequence.ID
                                              select id;
                    var result = existingIdQueryable.ToList();
                    Log.DebugFormat("{0} of {1} Deployment sequences are existing.", result.Count, ids.Count());
                    return result;
                }
            }
            catch (Exception e)
            {
                Log.Error("Error while checking which deployment sequence ids are existing.", e);
                throw new NetCimDataAccessException("Error while checking which deployment sequence ids are existing.", e);
            }
        }

        /// <summary>
        /// Checks if a deployment sequence name already exists.
        /// </summary>
        /// <param name="name">The name of the deployment sequences.</param>
        /// <param name="idsToExclude">The ids of the deployment sequences which should be excluded for checking.</param>
        /// <returns>True if the name is already existing, otherwise false.</returns>
        private bool IsNameExisting(string name, IEnumerable<int> idsToExclude)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // Only the exact empty string is rejected; whitespace-only names go on to the database
            // check.
            if (name.Equals(string.Empty))
            {
                throw new ArgumentException("Name cannot be empty.", "name");
            }

            Log.DebugFormat("Validate uniqueness of deployment sequence name '{0}'.", name);
            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    // Names are compared ignoring case, so "Base" and "base" count as the same
                    // name. The excluded id lets an update keep its own name.
                    var result = context.DeploymentSequence.Where(
                        x => !idsToExclude.Contains(x.ID) && 
                        x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)).Count() > 0;
                    Log.DebugFormat("Deployment sequence with name '{0}' does {1} exist.", name, result ? "already" : "not");
                    return result;
                }
            }
            catch (Exception e)
            {
                Log.Error("Error while validating uniqueness of deployment sequence name.", e);
                throw new NetCimDataAccessException("Error while validating uniqueness of deployment sequence name.", e);
            }
        }

        #endregion
    }
}
