using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.Entities;
using Velvenor.NetCim6.Common.ContentServerManagement;
using System.Linq.Dynamic.Core;
using System.Reflection;
using Entities = Velvenor.NetCim6.Entities;
using Host = Velvenor.NetCim6.Common.HostManagement.Host;
using log4net;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// This class handles all read and write data access operations on hosts.
    /// </summary>
    internal class HostDataAccess : IHostDataAccess
    {
        private static readonly log4net.ILog Log =
            log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IRuntimePermissionReader permissionReader;

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="permissionReader">Object, that reads all things that are assigned at runtime.</param>
        public HostDataAccess(IRuntimePermissionReader permissionReader)
        {
            this.permissionReader = permissionReader;
        }

        #region IHostReader implementation

        /// <summary>
        /// Lists existing hosts.
        /// </summary>
        /// <param name="filter">Filter for the property values of the hosts that must be listed.</param>
        /// <param name="orderDefinitions">Order definitions.</param>
        /// <param name="skip">Number of hosts to skip.</param>
        /// <param name="take">Number of hosts to take, maximum is 1000.</param>
        /// <returns>List of existing hosts which fulfills the optional filter and with the applied order definitions. Also
        /// contains the total number of known hosts and the number of hosts fulfilling the optional filter conditions.</returns>
        public ListResult<Host> ListHosts(HostFilter filter = null, IEnumerable<OrderDefinition<HostPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            Log.Debug("List hosts.");
            try
            {
				using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
				{
                    IQueryable<Entities.Host> hosts = null;
                    string conditionString = HostListingHelper.Instance.CreateConditionString(filter);
                    string orderingString = HostListingHelper.Instance.CreateOrderingString(orderDefinitions);
                    int numFilteredHosts = 0;
                    int numTotalHosts = 0;
                    var accessibleHosts = permissionReader.GetAccessibleHosts(context);

                    if (!string.IsNullOrEmpty(conditionString))
                    {
                        // The anonymous projection exposes HostGroupName, HardwareTypeName and a
                        // string BiosGuid so the dynamic condition string can refer to them by
                        // name. The projected member names must match what HostListingHelper puts
                        // into conditionString.
                        hosts = accessibleHosts
                            .Join(context.HostGroup,
                            host => host.HostGroupID,
                            hostGroup => hostGroup.ID,
                            (host, hostGroup) => new { host, hostGroup })
                            // Directly joining the HardwareType table creates an SQL Error:
                            // "Invalid column name 'HardwareType_IDNavigation'" when using the 'Dynamic Linq' library for filtering.
                            .Join(context.HardwareType,
                            h => h.host.HardwareTypeID,
                            hardwareType => hardwareType.ID,
                            (h, hardwareType) => new
                            {
                                ID = h.host.ID,
                                Name = h.host.Name,
                                BiosGuid = h.host.BiosGuid.ToString(),
                                HostGroupID = h.host.HostGroupID,
                                HardwareTypeID = h.host.HardwareTypeID,
                                ConfigChanged = h.host.ConfigChanged,
                                CreationTime = h.host.CreationTime,
                                State = h.host.State,
                                Entity = h.host,
                                HostGroupName = h.hostGroup.Name,
                                HardwareTypeName = hardwareType.Name
                            })
                            .Distinct()
                            .Where(conditionString)
                            .Select(x => x.Entity)
                            .OrderBy(orderingString);

                        // numTotalHosts counts every accessible host, and numFilteredHosts counts
                        // the filtered query before Skip and Take. Both are exact totals, not page
                        // sizes.
                        numTotalHosts = accessibleHosts.Count();
                        numFilteredHosts = hosts.Count();
                    }
                    else
                    {
                        // Without a condition the accessible hosts are ordered directly, with no
                        // join. So the filtered count equals the total count.
                        hosts = accessibleHosts.OrderBy(orderingString);
                        numTotalHosts = accessibleHosts.Count();
                        numFilteredHosts = numTotalHosts;
                    }

					// The Include calls load group, hardware type, jobs and variable options in
					// the same query, because HostBuilder.CreateHost runs after the context's
					// query has been materialised. Skip and Take are applied after ordering so
					// pages are stable only if orderingString gives a total order.
					var lstHosts = hosts
                        .Include(x => x.HostGroup)
                        .Include(x => x.HardwareType)
					    .Include(x => x.HostJob)
					    .Include(x => x.VariableValue.Select(y => y.Variable).Select(y => y.Option))
					    .Skip(skip)
					    .Take(take)
						.ToList()
					    .Select(x => HostBuilder.CreateHost(x))
						.ToList();

                    Log.DebugFormat("{0} hosts listed.", lstHosts.Count);

                    return new ListResult<Host>
                    {
                        Items = lstHosts,
                        NumItemsFiltered = numFilteredHosts,
                        NumItemsTotal = numTotalHosts
                    };
				}
            }
            catch (Exception ex)
            {
                Log.Error("Error while reading hosts.", ex);
                throw new NetCimDataAccessException("Error while reading hosts.", ex);
            }
        }

        /// <summary>
        /// Searches for hosts that containing the specified string in the name, BIOS GUID, host group name or hardware type name.
        /// </summary>
        /// <param name="searchCriteria">Expression to search for.</param>
        /// <param name="skip">Number of hosts to skip.</param>
        /// <param name="take">Number of hosts to take, maximum is 1000.</param>
        /// <returns>List of existing hosts found by their search criteria.</returns>
        public ListResult<Host> SearchHosts(string searchCriteria, int skip, int take)
        {
            Log.DebugFormat("Search hosts. Search criteria: {0}", searchCriteria);
            try
            {
                var listResult = new ListResult<Host>();

                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    IQueryable<Entities.Host> hosts = permissionReader.GetAccessibleHosts(context);

                    // SearchString joins name, BIOS GUID, hardware type name and host group name
                    // with spaces, so a criterion spanning two fields (e.g. "PC01 0000") can also
                    // match. Contains is translated to SQL LIKE, so case sensitivity follows the
                    // database collation.
                    var searchSource = from h in hosts
                                        select new
                                        {
                                            Host = h,
                                            SearchString = h.Name + " " + h.BiosGuid + " " + h.HardwareType.Name + " " + h.HostGroup.Name
                                        };

                    var searchResult = searchSource
                        .Where(x => x.SearchString.Contains(searchCriteria))
                        .Select(x => x.Host);

                    // The total counts all accessible hosts; the filtered count is taken before
                    // paging. Items are ordered by name so Skip and Take give consistent pages.
                    listResult.NumItemsTotal = hosts.Count();
                    listResult.NumItemsFiltered = searchResult.Count();
                    listResult.Items = searchResult
                        .OrderBy(x => x.Name)
                        .Include(x => x.HostGroup)
                        .Include(x => x.HostJob)
                        .Include(x => x.HardwareType)
                        .Include(x => x.VariableValue.Select(y => y.Variable).Select(y => y.Option))
                        .Skip(skip)
                        .Take(take)
                        .ToList()
                        .Select(x => HostBuilder.CreateHost(x))
                        .ToList();

                    Log.DebugFormat("{0} hosts found.", listResult.NumItemsFiltered);
                }

                return listResult;
            }
            catch (Exception ex)
            {
                Log.Error("Error while searching hosts.", ex);
                throw new NetCimDataAccessException("Error while searching hosts.", ex);
            }
        }
		
		/// <summary>
        /// Gets the host with the specified ID.
        /// </summary>
        /// <param name="id">ID of the host to get.</param>
        /// <returns>Host with the specified ID or null if host does not exist.</returns>
        public Host GetHost(int id)
        {
            Log.DebugFormat("Get host with id '{0}'.", id);
            try
            {
				using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
				{
					// GetHostEntity throws NetCimDataAccessException for an unknown or
					// inaccessible ID. That exception is rethrown unchanged below, so this method
					// never actually returns null.
					return HostBuilder.CreateHost(GetHostEntity(id, context));
				}
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while reading host.", ex);
                throw new NetCimDataAccessException("Error while reading host.", ex);
            }
        }

        /// <summary>
        /// Gets the possible hostnames for the hosts with the specified IDs.
        /// </summary>
        /// <param name="ids">IDs of the hosts.</param>
        /// <returns>Dictionary with host IDs as keys and arrays of it's possible hostnames with the deployment sequence as values.</returns>
        public IDictionary<int, string[]> GetHostNames(IEnumerable<int> ids)
        {
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }

            Log.DebugFormat("Get possible host names for hosts. IDs: '{0}'", string.Join(", ", ids));

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // ids is enumerated several times (Count, Contains, logging), so a lazily
                    // built sequence is evaluated repeatedly.
                    Dictionary<int, string[]> hostNamesByHostID = new Dictionary<int, string[]>(ids.Count());
                    var hosts = permissionReader.GetAccessibleHosts(context).Where(host => ids.Contains(host.ID));
                    // All sequence assignments of the involved host groups are loaded once. They
                    // are then split per host in memory, instead of one query per host.
                    List<DeploymentSequenceAssignment> assignments = hosts
                        .SelectMany(host => host.HostGroup.DeploymentSequenceAssignment)
                        .Distinct()
                        .ToList();

                    // hosts is still a query, so this loop runs it a second time against the
                    // database.
                    foreach (var host in hosts)
                    {
                        // Names are ordered by BootOrder, so index 0 is the first sequence booted.
                        // For example, prefix "A-", host "PC7", suffix "-x" gives "A-PC7-x". A
                        // host whose group has no assignments gets an empty array.
                        List<DeploymentSequenceAssignment> tempAssignments = assignments
                            .Where(ass => ass.HostGroupID == host.HostGroupID)
                            .OrderBy(ass => ass.BootOrder)
                            .ToList();

                        string[] hostNames = new string[tempAssignments.Count];

                        for (int i = 0; i < tempAssignments.Count; i++)
                        {
                            hostNames[i] = tempAssignments[i].HostNamePrefix + host.Name + tempAssignments[i].HostNameSuffix;
                        }

                        hostNamesByHostID.Add(host.ID, hostNames);
                    }

                    return hostNamesByHostID;
				}
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while getting host names for hosts.", ex);
                throw new NetCimDataAccessException("Error while getting host names for hosts.", ex);
            }
        }

        /// <summary>
        /// Checks if the host with the specified ID exists.
        /// </summary>
        /// <param name="id">ID of the host to check.</param>
        /// <returns>True, if the host exists, false if not.</returns>
        public bool HostExists(int id)
        {
            Log.DebugFormat("Check if host with id '{0}' exists.", id);
            // Existence here means existing and accessible to the caller, since GetExistingIDs
            // goes through the permission reader.
            bool result = this.GetExistingIDs(new int[] { id }).Count() == 1;
            Log.DebugFormat("Host with id '{0}' {1}.", id, result ? "exists" : "does not exist");
            return result;
        }

        /// <summary>
        /// Checks if hosts with the specified IDs exist.
        /// </summary>
        /// <param name="ids">IDs of the hosts to check.</param>
        /// <param name="unknownHostIDs">Output: IDs of the hosts that are unknown.</param>
        /// <returns>True, if all of the hosts exist, false if not.</returns>
        public bool HostsExist(IEnumerable<int> ids, out ICollection<int> unknownHostIDs)
        {
            // Duplicates are removed first so the count comparison below is not thrown off. For
            // example, {5, 5} would otherwise compare 1 found against 2 requested.
            ids = ids.Distinct();
            bool result;
            ICollection<int> existingHostIDs = this.GetExistingIDs(ids);

            if (existingHostIDs.Count == ids.Count())
            {
                Log.Debug("All hosts are existing.");
                result = true;
                unknownHostIDs = new List<int>();
            }
            else
            {
                Log.Debug("Not all hosts are existing.");
                result = false;
                // Except yields the requested IDs not found or not accessible, without duplicates.
                unknownHostIDs = ids.Except(existingHostIDs).ToList();
            }

            return result;
        }

        /// <summary>
        /// Checks if a host with the specified name already exists.
        /// </summary>
        /// <param name="name">Name to check.</param>
        /// <param name="idToExclude">ID of host that must not match.
        /// This parameter should be set when update operations on a host are performed.
        /// It is used to exclude the id of this host so that its own name does not count as matching.</param>
        /// <returns>True if a host with the specified name already exists.</returns>
        public bool HostNameExists(string name, int? idToExclude = null)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (name.Equals(string.Empty))
            {
                throw new ArgumentException("Name cannot be empty.", "name");
            }

            Log.DebugFormat("Validate uniqueness of host name '{0}'.", name);

            try
            {
				using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
				{
					// Unlike the ID checks, name uniqueness is tested against all hosts, not only
					// accessible ones. With idToExclude null, x.ID != null is never true in SQL,
					// so callers pass an ID only for updates.
					var result = context.Host.Where(x =>
						x.ID != idToExclude
						&& x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)).Count() > 0;

                    Log.DebugFormat("Host with name '{0}' does {1} exist.", name, result ? "already" : "not");

					return result;
				}
            }
            catch (Exception ex)
            {
                Log.Error("Error while validating uniqueness of host name.", ex);
                throw new NetCimDataAccessException("Error while validating uniqueness of host name.", ex);
            }
        }

        /// <summary>
        /// Checks if a host with the specified bios guid already exists.
        /// </summary>
        /// <param name="biosGuid">BIOS guid to check.</param>
        /// <param name="idToExclude">ID of host that must not match.
        /// This parameter should be ID when update operations on a host are performed.
        /// It is used to exclude the id of this host so that its own bios guid does not count as matching.</param>
        /// <returns>True if a host with the specified bios guid already exists.</returns>
        public bool HostBiosGuidExists(Guid biosGuid, int? idToExclude = null)
        {
            Log.DebugFormat("Validate uniqueness of bios guid '{0}'.", biosGuid);

            try
            {
				using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
				{
					// This checks all hosts regardless of access. The same null-ID comparison
					// applies as in HostNameExists.
					var result = context.Host.Where(x => x.ID != idToExclude && x.BiosGuid == biosGuid).Count() > 0;

                    Log.DebugFormat("Host with bios guid '{0}' does {1} exist.", biosGuid, result ? "already" : "not");

					return result;
				}
            }
            catch (Exception ex)
            {
                Log.Error("Error while validating uniqueness of bios guid.", ex);
                throw new NetCimDataAccessException("Error while validating uniqueness of bios guid.", ex);
            }
        }

        #endregion

        #region IHostWriter implementation

        /// <summary>
        /// Adds new host.
        /// </summary>
        /// <param name="attributes">Attributes of the host to be added.</param>
        /// <returns>ID of the host that was added.</returns>
        public int AddHost(IHostAttributes attributes)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            Log.DebugFormat("Add new host. Name: '{0}'", attributes.Name);

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // Variable allocations are resolved to variable IDs before the entity is
                    // built, so the new host is saved with its values in one SaveChanges.
                    var variableValues = GetVariableValuesForVariableAllocations(attributes.VariableAllocations, context);

                    var entity = HostBuilder.CreateHostEntity(attributes, variableValues);

                    context.Host.Add(entity);

                    // Zero written rows is turned into an exception, so a returned ID always
                    // belongs to a stored host.
                    if (context.SaveChanges() <= 0)
                    {
                        throw new NetCimDataAccessException("Number of written objects must be greater than 0.");
                    }

                    Log.DebugFormat("Host added. ID: '{0}', Name: '{1}'", entity.ID, entity.Name);

                    return entity.ID;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while adding host.", ex);
                throw new NetCimDataAccessException("Error while adding host.", ex);
            }
        }

        /// <summary>
        /// Updates host with the specified ID.
        /// </summary>
        /// <param name="id">ID of the host to update.</param>
        /// <param name="attributes">New attributes of the host.</param>
        /// <returns>True if update was successfull, false if not.</returns>
        public bool UpdateHost(int id, IHostAttributes attributes)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            Log.DebugFormat("Update host. Name: '{0}'", attributes.Name);

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // GetHostEntity throws if the host is missing or not accessible, so no field
                    // is changed for such an ID.
                    Entities.Host entity = GetHostEntity(id, context);

                    entity.HostGroupID = attributes.HostGroupID;
                    entity.HardwareTypeID = attributes.HardwareTypeID;
                    entity.Name = attributes.Name;
                    entity.BiosGuid = attributes.BiosGuid;
                    // Any update marks the host's configuration as changed. ResetConfigChangedFlag
                    // clears it again.
                    entity.ConfigChanged = true;

                    var variableValues = GetVariableValuesForVariableAllocations(attributes.VariableAllocations, context);
                    // Values not in the new allocation set are removed, existing ones are
                    // overwritten, and new ones are added, all within the one SaveChanges below.
                    UpdateVariableValues(id, variableValues, context);

                    // SaveChanges never returns a negative count, so this result is true whenever
                    // no exception is thrown, even with zero rows written.
                    return context.SaveChanges() >= 0;
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while update of host.", ex);
                throw new NetCimDataAccessException("Error while update of host.", ex);
            }
        }

        /// <summary>
        /// Delete all hosts with the specified IDs.
        /// </summary>
        /// <param name="ids">IDs of the hosts.</param>
        public void DeleteHosts(IEnumerable<int> ids)
        {
            Log.DebugFormat("Delete hosts with ids '{0}'.", string.Join(", ", ids));

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // Only accessible hosts are deleted; requested IDs that are unknown or
                    // inaccessible are silently ignored.
                    var hosts = permissionReader.GetAccessibleHosts(context).Where(h => ids.Contains(h.ID)).ToList();
                    var hostIDs = hosts.Select(h => h.ID).ToList();

                    // Dependent rows (IP configurations via interfaces, variable values, jobs) are
                    // queued for removal before the hosts themselves. All deletes are committed
                    // together by the single SaveChanges.
                    RemoveNetworkInterfaces(hostIDs, context);
                    // Passing an empty dictionary makes every variable value of these hosts count
                    // as removed.
                    RemoveVariableValues(hostIDs, new Dictionary<int, string>(), context);
                    RemoveHostJobs(hostIDs, context);

                    context.Host.RemoveRange(hosts);
                    context.SaveChanges();

                    Log.DebugFormat("Hosts {0} were deleted", string.Join(", ", hosts.Select(h => h.Name)));
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while deleting hosts.", ex);
                throw new NetCimDataAccessException("Error while deleting hosts.", ex);
            }
        }

        /// <summary>
        /// Update host state.
        /// </summary>
        /// <param name="hostID">ID of the host.</param>
        public void UpdateHostState(int hostID)
        {
            // ID 0 is rejected; other IDs are checked for existence and access by GetHostEntity.
            if (hostID == 0)
            {
                throw new ArgumentException("hostID");
            }

            Log.DebugFormat("Updating host state '{0}'.", hostID);

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    HostState hostState = HostState.OK;

                    var hostJobs = context.HostJob.Where(x => x.HostID == hostID);

                    // Precedence is: any Pending job makes the host Pending, then any Running job
                    // makes it Running. Otherwise the most recently available job decides.
                    if (hostJobs.Any(x => x.State == (int)HostJobState.Pending))
                    {
                        hostState = HostState.Pending;
                    }
                    else if (hostJobs.Any(x => x.State == (int)HostJobState.Running))
                    {
                        hostState = HostState.Running;
                    }
                    else
                    {
                        // Without any jobs the state stays OK.
                        var hostJob = hostJobs.OrderByDescending(x => x.AvailableTime).FirstOrDefault();

                        if (hostJob != null)
                        {
                            switch ((HostJobState)hostJob.State)
                            {
                                // A succeeded last job maps to Succeeded, not OK.
                                case HostJobState.Succeeded:
                                    hostState = HostState.Succeeded;
                                    break;
                                case HostJobState.Failed:
                                    hostState = HostState.Failed;
                                    break;
                                case HostJobState.TimedOut:
                                    hostState = HostState.Timeout;
                                    break;
                                default:
                                    hostState = HostState.OK;
                                    break;
                            }
                        }
                    }

                    // update host state
                    var host = GetHostEntity(hostID, context);
                    host.State = (int)hostState;

                    // save changes
                    context.SaveChanges();
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while updating host state.", ex);
                throw new NetCimDataAccessException("Error while updating host state.", ex);
            }
        }
        #endregion

        #region Child dependencies

        /// <summary>
        /// Updates the values of the host's variables.
        /// </summary>
        /// <param name="hostID">ID of the host.</param>
        /// <param name="variableValues">Dictionary whose keys are variable IDs and values are the new variable's values.</param>
        /// <param name="context">NetCim entities context.</param>
        private static void UpdateVariableValues(int hostID, IDictionary<int, string> variableValues, NetCimEntities context)
        {
            DateTime modificationTime = DateTime.UtcNow;

            // first remove all values which are not needed anymore
            RemoveVariableValues(new int[] { hostID }, variableValues, context);

            foreach (var variableValue in variableValues)
            {
                // One query per variable, acting on rows still tracked after the removal step.
                var entity = context.VariableValue
                    .Where(x => x.HostID == hostID && x.VariableID == variableValue.Key)
                    .FirstOrDefault();

                if (entity != null)
                {
                    entity.Value = variableValue.Value;
                }
                else
                {
                    // New values all share the one modification time taken at the start of this
                    // call.
                    entity = HostBuilder.CreateVariableValueEntity(variableValue.Key, variableValue.Value, modificationTime);
                    entity.HostID = hostID;
                    context.VariableValue.Add(entity);
                }
            }
        }

        /// <summary>
        /// Removes all variable values of the specified hosts which are not existing in the specified dictionary.
        /// </summary>
        /// <param name="hostIDs">IDs of the hosts.</param>
        /// <param name="variableValues">Dictionary whose keys are variable IDs and values are the new variable's values.</param>
        /// <param name="context">NetCim entities context.</param>
        private static void RemoveVariableValues(IEnumerable<int> hostIDs, IDictionary<int, string> variableValues, NetCimEntities context)
        {
            // All variable values that are stored in the database for this host
            // but are not contained in the new variable values must be removed.
            Func<Entities.VariableValue, bool> isVariableValueRemoved =
                entity => !variableValues.Any(x => x.Key == entity.VariableID);

            // ToList is necessary because we need to iterate over the entities and thus cannot use IQueryable<T> here
            IEnumerable<Entities.VariableValue> toBeDeleted = context.VariableValue
                .Where(x => hostIDs.Contains(x.HostID))
                .ToList()
                .Where(x => isVariableValueRemoved(x));

            // The removal is only queued; the caller's SaveChanges commits it.
            context.VariableValue.RemoveRange(toBeDeleted);
        }

        /// <summary>
        /// Gets the variable values for the specified variable allocations.
        /// </summary>
        /// <param name="allocations">Allocations of variables specified by deployment sequence and variable name.</param>
        /// <param name="context">NetCim entities context.</param>
        /// <returns>Dictionary whose keys are IDs of variable instances and values are variable values.</returns>
        private static IDictionary<int, string> GetVariableValuesForVariableAllocations(ICollection<VariableAllocation> allocations, NetCimEntities context)
        {
            // Allocations are matched to variables by deployment sequence ID plus variable name.
            // Allocations with no matching variable are dropped. Two allocations resolving to the
            // same variable make ToDictionary throw. A null collection yields an empty dictionary.
            return ((allocations != null)
                ? allocations.Join(
                    context.Variable,
                    (VariableAllocation a) => new { a.DeploymentSequenceID, a.Variable.Name },
                    (Entities.Variable var) => new { var.DeploymentSequenceID, var.Name },
                    (VariableAllocation a, Entities.Variable var) => new KeyValuePair<int, string>(var.ID, a.Variable.StringValue)
                ).ToDictionary(keyItem => keyItem.Key, valueItem => valueItem.Value)
                : new Dictionary<int, string>());
        }

        /// <summary>
        /// Gets the host entity with the specified ID.
        /// </summary>
        /// <param name="id">ID.</param>
        /// <param name="context">NetCim entities context.</param>
        /// <returns>Host entity with the specified ID. Throws if the host does not exist or is not accessible.</returns>
        private Entities.Host GetHostEntity(int id, NetCimEntities context)
        {

            // The includes match those of ListHosts so HostBuilder.CreateHost sees the same loaded
            // data. SingleOrDefault throws if more than one host has the ID.
            var entity = this.permissionReader.GetAccessibleHosts(context)
                .Include(x => x.HostGroup)
                .Include(x => x.HardwareType)
				.Include(x => x.HostJob)
				.Include(x => x.VariableValue.Select(y => y.Variable).Select(y => y.Option))
                .SingleOrDefault(h => h.ID == id);

            if (entity == null)
            {
                string message = string.Format("Host with id '{0}' does not exist or is not accessible.", id);
                Log.Error(message);
                throw new NetCimDataAccessException(message);
            }

            return entity;
        }

        /// <summary>
        /// Removes host jobs.
        /// </summary>
        /// <param name="hostIDs">IDs of the hosts.</param>
        /// <param name="context">NetCim entities context.</param>
        private void RemoveHostJobs(IEnumerable<int> hostIDs, NetCimEntities context)
        {
            IEnumerable<Entities.HostJob> HostJobs = context.HostJob.Where(x => hostIDs.Contains(x.HostID));
            context.HostJob.RemoveRange(HostJobs);
        }

        /// <summary>
        /// Removes network interfaces.
        /// </summary>
        /// <param name="hostIDs">IDs of the hosts.</param>
        /// <param name="context">NetCim entities context.</param>
        private void RemoveNetworkInterfaces(IEnumerable<int> hostIDs, NetCimEntities context)
        {
            IEnumerable<Entities.NetworkInterface> networkInterfaces = context.NetworkInterface.Where(x => hostIDs.Contains(x.HostID));
            // The IP configurations are queued before their network interfaces, so children are
            // removed along with parents in the same save.
            this.RemoveIPConfigurations(networkInterfaces.Select(x => x.ID), context);
            context.NetworkInterface.RemoveRange(networkInterfaces);
        }

        /// <summary>
        /// Removes IP configurations.
        /// </summary>
        /// <param name="networkInterfaceIDs">IDs of the network interfaces.</param>
        /// <param name="context">NetCim entities context.</param>
        private void RemoveIPConfigurations(IEnumerable<int> networkInterfaceIDs, NetCimEntities context)
        {
            IEnumerable<Entities.IPConfiguration> ipConfigs = context.IPConfiguration.Where(x => networkInterfaceIDs.Contains(x.NetworkInterfaceID));
            context.IPConfiguration.RemoveRange(ipConfigs);
        }

        #endregion

        /// <summary>
        /// Checks which of the specified IDs exist.
        /// </summary>
        /// <param name="ids">IDs to check.</param>
        /// <returns>IDs of the hosts that exist.</returns>
        private ICollection<int> GetExistingIDs(IEnumerable<int> ids)
        {
            Log.Debug("Check which host ids are existing.");

            try
            {
				using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
				{
					// Only accessible hosts count as existing, so an inaccessible ID is reported
					// like an unknown one.
					var existingIDs = permissionReader.GetAccessibleHosts(context).Where(host => ids.Contains(host.ID)).Select(host => host.ID).ToList();
					Log.DebugFormat("{0} of {1} hosts are existing.", existingIDs.Count, ids.Count());
					return existingIDs;
				}
            }
            catch (Exception ex)
            {
                Log.Error("Error while checking which host ids are existing.", ex);
                throw new NetCimDataAccessException("Error while checking which host ids are existing.", ex);
            }
        }

        /// <summary>
        /// Resets the config changed flag.
        /// </summary>
        /// <param name="ids">Ids of hosts to reset config changed flag on.</param>
        public void ResetConfigChangedFlag(IEnumerable<int> ids)
        {
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }

            Log.DebugFormat("Reset config changed flag on hosts. IDs: '{0}'", string.Join(", ", ids));

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // Hosts not found or not accessible are skipped without error; the flags are
                    // persisted by the SaveChanges below.
                    permissionReader.GetAccessibleHosts(context).Where(host => ids.Contains(host.ID)).ToList().ForEach(host => host.ConfigChanged = false);
                    context.SaveChanges();
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while reseting config changed flag on hosts.", ex);
                throw new NetCimDataAccessException("Error while reseting config changed flag on hosts.", ex);
            }
        }

        /// <summary>
        /// Lists the network information of specific hosts.
        /// </summary>
        /// <param name="ids">Ids of the hosts.</param>
        public IEnumerable<HostNetworkInformation> ListHostNetworkInformation(IEnumerable<int> ids)
        {
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }

            Log.DebugFormat("Get host network information. IDs: '{0}'", string.Join(", ", ids));

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
				{
					// Mapping to HostNetworkInformation runs in memory after ToList, so it must
					// finish before the context is disposed. HostSequenceNames, ContentServers and
					// NetworkInterfaces are lists built from the loaded navigation collections
					// before the context is disposed. They are not sorted by
					// BootOrder, unlike GetHostNames.
					var hostsWithContentServer =
                        this.permissionReader.GetAccessibleHosts(context)
                        .Where(x => ids.Contains(x.ID))
						.Include(x => x.HostGroup.DeploymentSequenceAssignment)
                        .Include(x => x.HostGroup.ContentServerAssignment.Select(y => y.ContentServer))
						.Include(x => x.NetworkInterface.Select(y => y.IPConfiguration))
                        .ToList()
						.Select(x => new HostNetworkInformation
						{
							HostID = x.ID,
							HostName = x.Name,
							HostSequenceNames = x.HostGroup.DeploymentSequenceAssignment
								.Select(y => HostBuilder.CreateHostSequenceName(y.HostNamePrefix, x.Name, y.HostNameSuffix)).ToList(),
							ContentServers = x.HostGroup.ContentServerAssignment
								.Select(y => ContentServerBuilder.CreateContentServer(y.ContentServer, 0)).ToList(),
							NetworkInterfaces = x.NetworkInterface
								.Select(y => NetworkInterfaceBuilder.CreateNetworkInterface(y)).ToList()
						}).ToList();

					return hostsWithContentServer;
				}
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while getting host network information.", ex);
                throw new NetCimDataAccessException("Error while getting host network information.", ex);
            }
        }
    }
}
