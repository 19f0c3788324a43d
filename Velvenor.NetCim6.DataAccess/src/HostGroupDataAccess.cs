using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostGroupManagement;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.Entities;
using log4net;
using HostGroup = Velvenor.NetCim6.Common.HostGroupManagement.HostGroup;
using DeploymentSequenceAssignment = Velvenor.NetCim6.Common.HostGroupManagement.DeploymentSequenceAssignment;
using ContentServerAssignment = Velvenor.NetCim6.Entities.ContentServerAssignment;

namespace Velvenor.NetCim6.DataAccess
{
    internal class HostGroupDataAccess : IHostGroupDataAccess, IHostGroupReader, IHostGroupWriter
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IRuntimePermissionReader permissionReader;

        public HostGroupDataAccess(IRuntimePermissionReader permissionReader)
        {
            this.permissionReader = permissionReader;
        }

        public ListResult<HostGroup> ListHostGroups(HostGroupFilter filter = null, IEnumerable<OrderDefinition<HostGroupPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            Log.Debug("List host groups.");

            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    IQueryable<Entities.HostGroup> hostGroupEntities = null;
                    var whereClause = HostGroupListingHelper.Instance.CreateConditionString(filter);
                    var orderBy = HostGroupListingHelper.Instance.CreateOrderingString(orderDefinitions);
                    int numItemsFiltered = 0;
                    int numItemsTotal = 0;

                    var accessibleHostGroupEntities = this.permissionReader.GetAccessibleHostGroups(context);

                    // With a filter, groups are joined to both assignment tables so the condition
                    // string can refer to their columns. Because these are left joins, a group
                    // lacking either kind of assignment can still match a filter. Distinct removes
                    // the duplicate rows the joins produce.
                    if (!string.IsNullOrEmpty(whereClause))
                    {
                        hostGroupEntities =
                            accessibleHostGroupEntities
                            .GroupJoin(
                                context.DeploymentSequenceAssignment,
                                hostGroup => hostGroup.ID,
                                deploymentSequenceAssignment => deploymentSequenceAssignment.HostGroupID,
                                (hostGroup, deploymentSequenceAssignments) =>
                                    new
                                    {
                                        hostGroup = hostGroup,
                                        deploymentSequenceAssignments = deploymentSequenceAssignments
                                    })
                            .SelectMany(
                                x => x.deploymentSequenceAssignments.DefaultIfEmpty(),
                                (x, deploymentSequenceAssignment) =>
                                    new
                                    {
                                        hostGroup = x.hostGroup,
                                        deploymentSequenceAssignment = deploymentSequenceAssignment
                                    })
                            .GroupJoin(
                                    context.ContentServerAssignment,
                                    h => h.hostGroup.ID,
                                    contentServerAssignment => contentServerAssignment.HostGroupID,
                                    (h, contentServerAssignments) =>
                                        new
                                        {
                                            h = h,
                                            contentServerAssignments = contentServerAssignments
                                        })
                            .SelectMany(
                                    x => x.contentServerAssignments.DefaultIfEmpty(),
                                    (x, contentServerAssignment) =>
                                        new
                                        {
                                            HostGroup = x.h.hostGroup,
                                            x.h.deploymentSequenceAssignment,
                                            contentServerAssignment
                                        })
                            .Where(whereClause)
                            .Select(x => x.HostGroup)
                            .Distinct()
                            .OrderBy(orderBy);

                        // The total counts all accessible groups, while the filtered count uses
                        // the joined and filtered query.
                        numItemsTotal = accessibleHostGroupEntities.Count();
                        numItemsFiltered = hostGroupEntities.Count();

                    }
                    else
                    {
                        hostGroupEntities = accessibleHostGroupEntities.OrderBy(orderBy);
                        numItemsTotal = hostGroupEntities.Count();
                        numItemsFiltered = numItemsTotal;
                    }

                    // Every ID in the filtered query gets an entry in this dictionary, so the
                    // lookup on each paged item below cannot miss.
                    var references = this.GetReferencedHostGroupPermissions(context, hostGroupEntities.Select(x => x.ID).ToArray());

                    // Skip and Take are applied after ordering so that paging stays stable. The
                    // ToList before the builder call makes the paging run in the database.
                    var hostGroups = hostGroupEntities
                        .Include(x => x.DeploymentSequenceAssignment)
                        .Include(x => x.ContentServerAssignment)
                        .Include(x => x.Host)
                        .Skip(skip)
                        .Take(take)
                        .ToList()
                        .Select(x => HostGroupBuilder.CreateHostGroup(x, references[x.ID]))
                        .ToList();


                    Log.DebugFormat("{0} host groups listed.", hostGroups.Count);

                    return new ListResult<HostGroup>() { Items = hostGroups, NumItemsTotal = numItemsTotal, NumItemsFiltered = numItemsFiltered };
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while reading host groups.", ex);
                throw new NetCimDataAccessException("Error while reading host groups.", ex);
            }
        }


        public HostGroup GetHostGroup(int id)
        {
            Log.Debug("Get host group.");

            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    var hostGroupEntity = this.GetHostGroupEntity(id, context);
                    var references = this.GetReferencedHostGroupPermissions(context, id)[id];
                    var hostGroup = HostGroupBuilder.CreateHostGroup(hostGroupEntity,references);
                    return hostGroup;
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while reading host group.", ex);
                throw new NetCimDataAccessException("Error while reading host group.", ex);
            }
        }

        public int AddHostGroup(IHostGroupAttributes attributes)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            Log.DebugFormat("Add new host group. Name: '{0}'", attributes.Name);
            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    var hostGroupEntity = HostGroupBuilder.CreateHostGroupEntity(attributes);

                    context.HostGroup.Add(hostGroupEntity);
                    var count = context.SaveChanges();

                    if (count <= 0)
                    {
                        throw new NetCimDataAccessException("Number of written objects must be greater than 0.");
                    }
                    Log.DebugFormat("Host group added. ID: '{0}', Name: '{1}'", hostGroupEntity.ID, hostGroupEntity.Name);

                    return hostGroupEntity.ID;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while adding host group.", ex);
                throw new NetCimDataAccessException("Error while adding host group.", ex);
            }
        }

        public bool UpdateHostGroup(int id, IHostGroupAttributes attributes)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            Log.DebugFormat("Update host group. Name: '{0}'", attributes.Name);
            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                using (var transaction = context.Database.BeginTransaction())
                {
                    try
                        {
                            var hostGroupEntity = GetHostGroupEntity(id, context);
                            hostGroupEntity.Name = attributes.Name;
                            hostGroupEntity.Description = attributes.Description;
                            hostGroupEntity.NativeBootEnabled = attributes.NativeBootEnabled;
                            hostGroupEntity.BootMenuTimeout = attributes.BootMenuTimeout;
                            // The stored password hash is only replaced when the caller asks for
                            // it. Otherwise the current hash is kept.
                            if (attributes.HostPassword.OverwriteExistingValue)
                            {
                                hostGroupEntity.HostPassword = attributes.HostPassword.GetHashedValue();
                            }

                            UpdateContentServerAssignments(id, attributes.ContentServerIDs, context);

                            UpdateDeploymentSequenceAssignments(id, attributes.DeploymentSequenceAssignments, context);

                            // SaveChanges returns the number of rows written, which is never
                            // negative, so this is true whenever no exception is thrown. The
                            // stored procedure therefore runs on every successful update, inside
                            // the same transaction.
                            var result = context.SaveChanges() >= 0;

                            if (result)
                            {
                                // This runs after SaveChanges, so the procedure sees the changes
                                // written in this transaction. Its own failure rolls back the
                                // whole update.
                                context.Database.ExecuteStoredProcedureWithIdentifierListParameter("OnHostGroupConfigChanged", new[] { id });
                            }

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
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while update of host group.", ex);
                throw new NetCimDataAccessException("Error while update of host group.", ex);
            }
        }

        public void DeleteHostGroup(int id)
        {
            Log.DebugFormat("Delete host group with id '{0}'.", id);
            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    var entity = GetHostGroupEntity(id, context);

                    // The dependent rows are removed before the group itself, and a single
                    // SaveChanges writes all the removals. Passing empty lists makes every
                    // assignment count as removed.
                    this.RemoveHostGroupBroadcastAddresses(new List<int>(new[] { id }), context);
                    RemoveContentServerAssignments(entity.ID, new int[] { }, context);
                    RemoveDeploymentSequenceAssignments(entity.ID, new DeploymentSequenceAssignment[] { }, context);
                    RemoveHostGroupPermissions(entity.ID,context);

                    context.HostGroup.Remove(entity);
                    context.SaveChanges();
                    Log.DebugFormat("Host group '{0}' was deleted", entity.Name);
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while deleting host group.", ex);
                throw new NetCimDataAccessException("Error while deleting host group.", ex);
            }
        }

        public bool HostGroupExists(int id)
        {
            Log.DebugFormat("Check if host group with id '{0}' exists.", id);
            // Only groups accessible through the permission reader count as existing.
            var result = GetExistingIDs(new[] { id }).Count() == 1;
            Log.DebugFormat("Host group with id '{0}' {1}.", id, result ? "exists" : "does not exist");
            return result;
        }

        public bool HostGroupsExist(IEnumerable<int> ids, out ICollection<int> unknownHostGroupIDs)
        {
            // The IDs are deduplicated first, so a repeated ID does not make the count comparison
            // fail.
            ids = ids.Distinct();

            bool allExisting;
            var existingIDs = GetExistingIDs(ids);

            if (existingIDs.Count == ids.Count())
            {
                Log.Debug("All host groups are existing.");
                allExisting = true;
                unknownHostGroupIDs = new List<int>();
            }
            else
            {
                Log.Debug("Not all host groups are existing.");
                allExisting = false;
                unknownHostGroupIDs = ids.Except(existingIDs).ToList();
            }

            return allExisting;
        }

        public bool HostGroupNameExists(string name, int? idToExclude = null)
        {
            var idsToExclude = new List<int>();
            if (idToExclude.HasValue)
            {
                idsToExclude.Add(idToExclude.Value);
            }

            return this.IsNameExisting(name, idsToExclude);
        }

        public int GetHostGroupIDByName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (name.Equals(string.Empty))
            {
                throw new ArgumentException("Name cannot be empty.", "name");
            }

            Log.DebugFormat("Get ID by host group name '{0}'.", name);
            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    // This lookup does not go through the permission reader, so any group can be
                    // found by name. The name match ignores case.
                    var entity = context.HostGroup.FirstOrDefault(x => x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));

                    if (entity == null)
                    {
                        var msg = string.Format("Host group with name '{0}' does not exist or is not accessible.", name);
                        Log.Debug(msg);
                        throw new NetCimDataAccessException(msg);
                    }

                    return entity.ID;
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while getting identifier by host group name.", ex);
                throw new NetCimDataAccessException("Error while getting identifier by host group name.", ex);
            }
        }

        private static void UpdateContentServerAssignments(int hostGroupID, IList<int> assignmentsToSave, NetCimEntities context)
        {
            RemoveContentServerAssignments(hostGroupID, assignmentsToSave, context);

            int priorityOrder = 0;
            foreach (var contentServerID in assignmentsToSave)
            {
                // After the removal step, a row with this server at this priority exists only if
                // it was kept, so a new row is added only for changed or new positions.
                if (context.ContentServerAssignment.Where(x => x.HostGroupID == hostGroupID && x.ContentServerID == contentServerID && x.PriorityOrder == priorityOrder).FirstOrDefault() == null)
                {
                    var entity = HostGroupBuilder.CreateContentServerAssignmentEntity(contentServerID, priorityOrder);
                    entity.HostGroupID = hostGroupID;
                    context.ContentServerAssignment.Add(entity);
                }
                // The priority is the index in the saved list. It goes up even when a row is
                // reused, so it always equals that index.
                priorityOrder++;
            }
        }

        private static void RemoveContentServerAssignments(int hostGroupID, IList<int> assignmentsToSave, NetCimEntities context)
        {
            // An existing row survives only if the saved list holds the same content server at the
            // row's priority index. Example: saved [7, 9] against rows (7 at 0, 9 at 2) keeps the
            // row at 0 and removes the row at 2, which is out of range.
            Func<ContentServerAssignment, bool> isContentServerAssignmentRemoved =
                entity => entity.PriorityOrder < 0 ||
                          entity.PriorityOrder >= assignmentsToSave.Count ||
                          assignmentsToSave[entity.PriorityOrder] != entity.ContentServerID;

            // First iteration to evaluate entity that should be removed 
            var existingAssignments = context.ContentServerAssignment
                                             .Where(x => x.HostGroupID == hostGroupID)
                                             .ToList();

            // Second iteration to remove those entities from collection 
            var deletableAssignments = existingAssignments
                                             .Where(
                                                x => isContentServerAssignmentRemoved(x)
                                             ).ToList();

            context.ContentServerAssignment.RemoveRange(deletableAssignments);
        }

        private static void UpdateDeploymentSequenceAssignments(int hostGroupID, IList<DeploymentSequenceAssignment> assignmentsToSave, NetCimEntities context)
        {
            RemoveDeploymentSequenceAssignments(hostGroupID, assignmentsToSave, context);

            int bootOrder = 0;
            foreach (var assignment in assignmentsToSave)
            {
                // A row kept by the removal step is updated in place, not recreated, so its
                // identity stays the same.
                var existingEntity = context.DeploymentSequenceAssignment
                                     .Where(x => x.HostGroupID == hostGroupID && x.DeploymentSequenceID == assignment.DeploymentSequenceID && x.BootOrder == bootOrder)
                                     .FirstOrDefault();
                if (existingEntity != null)
                {
                    existingEntity.AutoRecoveryEnabled = assignment.AutoRecoveryEnabled;
                    existingEntity.HostNamePrefix = assignment.HostNamePrefix;
                    existingEntity.HostNameSuffix = assignment.HostNameSuffix;
                    // A missing value or a blank space stores null. Any other character is stored
                    // as a one-character string.
                    existingEntity.DataPartitionDriveLetter = (!assignment.DataPartitionDriveLetter.HasValue || assignment.DataPartitionDriveLetter.Value == ' ') ? null : assignment.DataPartitionDriveLetter.ToString();
                    existingEntity.DataPartitionSize = assignment.DataPartitionSize;
                }
                else
                {
                    var entity = HostGroupBuilder.CreateDeploymentSequenceAssignmentEntity(assignment, bootOrder);
                    entity.HostGroupID = hostGroupID;
                    context.DeploymentSequenceAssignment.Add(entity);
                }
                // The boot order is the index in the saved list, which matches the rule the
                // removal step uses.
                bootOrder++;
            }
        }

        private static void RemoveDeploymentSequenceAssignments(int hostGroupID, IList<DeploymentSequenceAssignment> assignmentsToSave, NetCimEntities context)
        {
            // An existing row survives only if the saved list holds the same deployment sequence
            // at the row's boot order index. Any other row is removed, including negative or
            // out-of-range boot orders.
            Func<Entities.DeploymentSequenceAssignment, bool> isDeploymentSequenceAssignmentRemoved =
                entity => entity.BootOrder < 0 ||
                          entity.BootOrder >= assignmentsToSave.Count ||
                          assignmentsToSave[entity.BootOrder].DeploymentSequenceID != entity.DeploymentSequenceID;

            // First iteration to evaluate entity that should be removed 
            var existingAssignments = context.DeploymentSequenceAssignment
                                             .Where(x => x.HostGroupID == hostGroupID)
                                             .ToList();

            // Second iteration to remove those entities from collection 
            var deletableAssignments = existingAssignments
                                             .Where(
                                                x => isDeploymentSequenceAssignmentRemoved(x)
                                             ).ToList();

            // Variable values are cleared before the assignments are removed, and both removals
            // wait for the caller's SaveChanges.
            RemoveObsoleteVariableValues(hostGroupID, assignmentsToSave, deletableAssignments, context);
            context.DeploymentSequenceAssignment.RemoveRange(deletableAssignments);
        }

        private static void RemoveObsoleteVariableValues(int hostGroupID, IList<DeploymentSequenceAssignment> assignmentsToSave, IEnumerable<Entities.DeploymentSequenceAssignment> assignmentsToRemove, NetCimEntities context)
        {
            // A sequence whose slot moved but that still appears elsewhere in the saved list is
            // excluded, so the hosts keep their variable values for it.
            var removedSequences = assignmentsToRemove.Select(x => x.DeploymentSequenceID).Except(assignmentsToSave.Select(x => x.DeploymentSequenceID));

            // First throws if the group row is missing. Every caller has already loaded the group
            // through GetHostGroupEntity, so this lookup does not reach that case there.
            var removedVariableValues =
                        context.HostGroup.Where(hostGroup => hostGroup.ID == hostGroupID).First().Host
                            .SelectMany(host => host.VariableValue).Where(val => removedSequences.Contains(val.Variable.DeploymentSequenceID));

            context.VariableValue.RemoveRange(removedVariableValues);
        }

        private static void RemoveHostGroupPermissions(int hostGroupID,NetCimEntities context)
        {
            var permissions =
                context.HostGroupPermission.Where(x => x.HostGroupID == hostGroupID);

            context.HostGroupPermission.RemoveRange(permissions);
        }

        private IDictionary<int, int> GetReferencedHostGroupPermissions(NetCimEntities context, params int[] hostGroupIDs)
        {
            try
            {
                Log.DebugFormat("Get host group permissions for host groups with id in '{0}'", string.Join(", ", hostGroupIDs));

                // Every profile with access to all host groups counts once toward each group, on
                // top of its explicit permission rows. Example: 2 such profiles and 3 permission
                // rows for group 5 give 5 references.
                int implicitRefCount = context.PermissionProfile.Count(profile => profile.HasAccessToAllHostGroups);
                Log.DebugFormat("Number of implicit references to each profile: {0}", implicitRefCount);

                IDictionary<int, int> refs = hostGroupIDs.ToDictionary(x => x, y => implicitRefCount);

                // This join runs over the in-memory ID array. Groups without any permission rows
                // keep only the implicit count.
                var result = hostGroupIDs
                    .Join(context.HostGroupPermission, hostGroupID => hostGroupID, hgPermission => hgPermission.HostGroupID, (hostGroupID, hgPermission) => new { hostGroupID, hgPermission })
                    .GroupBy(a => a.hgPermission.HostGroupID, a => a.hgPermission)
                    .Select(p => new { HostGroupID = p.Key, PermissionCount = p.Count() });

                foreach (var r in result)
                {
                    refs[r.HostGroupID] += r.PermissionCount;
                    Log.DebugFormat("Number of explicit references to host group {0}: {1}; Total references: {2}", r.HostGroupID, r.PermissionCount,r.PermissionCount + implicitRefCount);
                }


                return refs;
            }
            catch (Exception ex)
            {
                throw new NetCimDataAccessException("An unknown exception occurred while getting host group permissions for host groups.", ex);
            }
        }

        private Entities.HostGroup GetHostGroupEntity(int id, NetCimEntities context)
        {
            // SingleOrDefault throws if more than one accessible group has this ID. A group that
            // is not accessible is reported the same way as one that does not exist.
            var entity = permissionReader.GetAccessibleHostGroups(context).SingleOrDefault(hg => hg.ID == id);
            if (entity == null)
            {
                var msg = string.Format("Host group with id '{0}' does not exist.", id);
                Log.Error(msg);
                throw new NetCimDataAccessException(msg);
            }
            return entity;
        }

        private ICollection<int> GetExistingIDs(IEnumerable<int> ids)
        {
            Log.Debug("Check which host group ids are existing.");

            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    var existingIDs =
                        this.permissionReader.GetAccessibleHostGroups(context).Where(hostGroup => ids.Contains(hostGroup.ID))
                            .Select(hostGroup => hostGroup.ID)
                            .ToList();

                    Log.DebugFormat("{0} of {1} host groups are existing.", existingIDs.Count, ids.Count());
                    return existingIDs;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while checking which host group ids are existing.", ex);
                throw new NetCimDataAccessException("Error while checking which host group ids are existing.", ex);
            }
        }

        private bool IsNameExisting(string name, IEnumerable<int> idsToExclude)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (name.Equals(string.Empty))
            {
                throw new ArgumentException("Name cannot be empty.", "name");
            }

            Log.DebugFormat("Validate uniqueness of host group name '{0}'.", name);
            try
            {
                bool result;
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    // The uniqueness check ignores case and only looks at groups accessible
                    // through the permission reader. The excluded IDs let an update keep the
                    // group's own name.
                    var entitiesWithSameName =
                        this.permissionReader.GetAccessibleHostGroups(context).Where(
                            x => !idsToExclude.Contains(x.ID) && x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)).Count();
                    result = entitiesWithSameName > 0;

                    Log.DebugFormat("Host group with name '{0}' does {1} exist.", name, result ? "already" : "not");
                    return result;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while validating uniqueness of host group name.", ex);
                throw new NetCimDataAccessException("Error while validating uniqueness of host group name.", ex);
            }
        }


        public void UpdateHostGroupState(int hostGroupID)
        {
            // An ID of zero is rejected. Other values are checked by GetHostGroupEntity, which
            // throws if the group is not accessible.
            if (hostGroupID == 0)
            {
                throw new ArgumentException("hostGroupID");
            }

            Log.DebugFormat("Updating host group state '{0}'.", hostGroupID);


            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    HostGroupState state = HostGroupState.Stable;

                    // The checks run in order of precedence. Blocked wins over unstable, which
                    // wins over sleeping. A group with no hosts, or with mixed healthy states,
                    // stays Stable.
                    var hosts = context.Host.Where(x => x.HostGroupID == hostGroupID);

                    if (hosts.Any(x => x.State == (int)HostState.Blocked))
                    {
                        state = HostGroupState.Blocked;
                    }
                    else if (hosts.Any(x => x.State == (int)HostState.Unstable || x.State == (int)HostState.Unknown || x.State == (int)HostState.CSUnreachable))
                    {
                        state = HostGroupState.Unstable;
                    }
                    else if (hosts.Any() && hosts.All(x => x.State == (int)HostState.Sleeping)) 
                    {
                        state = HostGroupState.Sleeping;
                    }

                    GetHostGroupEntity(hostGroupID, context).State = (int)state;
                    context.SaveChanges();
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while updating host group state.", ex);
                throw new NetCimDataAccessException("Error while updating host group state.", ex);
            }
        }

        private void RemoveHostGroupBroadcastAddresses(IEnumerable<int> hostGroupIDs, NetCimEntities context)
        {
            var hostGroupBroadcastAddressesToRemove = context.HostGroupBroadcastAddress.Where(x => hostGroupIDs.Contains(x.HostGroupID));
            context.HostGroupBroadcastAddress.RemoveRange(hostGroupBroadcastAddressesToRemove);
        }

        private class HostGroupEntityItem
        {
            public Entities.HostGroup HostGroupEntity { get; set; }
            public HostGroupState HostGroupState { get; set; }
        }
    }
}
