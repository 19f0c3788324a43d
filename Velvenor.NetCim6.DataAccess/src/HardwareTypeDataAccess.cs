using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HardwareTypeManagement;
using Velvenor.NetCim6.Entities;
using HardwareType = Velvenor.NetCim6.Common.HardwareTypeManagement.HardwareType;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// A hardware type data access that provides, gets, adds, updates and deletes hardware types from a database.
    /// </summary>
    internal class HardwareTypeDataAccess : IHardwareTypeDataAccess
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IRuntimePermissionReader permissionReader;

        /// <summary>
        /// Initializes a new instance of the <c>HardwareTypeDataAccess</c> class.
        /// </summary>
        /// <param name="permissionReader">This instance of <see cref="IRuntimePermissionReader"/> is used to consider permissions in queries.</param>
        public HardwareTypeDataAccess(IRuntimePermissionReader permissionReader)
        {
            this.permissionReader = permissionReader;
        }

        #region Implementation of IHardwareTypeReader

        /// <inheritdoc/>
        public ListResult<HardwareType> ListHardwareTypes(HardwareTypeFilter filter = null, IEnumerable<OrderDefinition<HardwareTypePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            Log.Debug("List hardware types.");

            try
            {
                using (NetCimEntities netCimEntities = EntitiesFactory.CreateNetCimEntities())
                {                    
                   IQueryable<Entities.HardwareType> filteredHardwareTypes=null;
                   var conditionString = HardwareTypeListingHelper.Instance.CreateConditionString(filter);
                   var sortString = HardwareTypeListingHelper.Instance.CreateOrderingString(orderDefinitions);
                   int numberOfResultsInTotal = 0;
                   int numberOfResults = 0;
                   if (!String.IsNullOrEmpty(conditionString))
                   {
                       filteredHardwareTypes = netCimEntities.HardwareType.Where(conditionString).Distinct().OrderBy(sortString); // indirect filtering by host-related filter options applys Distinct() that breaks ordering, so ordering is performed again

                       numberOfResultsInTotal = netCimEntities.HardwareType.Count();
                       numberOfResults = filteredHardwareTypes.Count();
                   }
                   else
                   {
                       filteredHardwareTypes = netCimEntities.HardwareType.OrderBy(sortString);
                       numberOfResultsInTotal = filteredHardwareTypes.Count();
                       numberOfResults = numberOfResultsInTotal;
                   }

                   List<Entities.HardwareType> selAcLoadHardwareTypes = filteredHardwareTypes.Skip(skip).Take(take).ToList();
                   List<int> HTIds = selAcLoadHardwareTypes.Select(hardwareType => hardwareType.ID).ToList();

                   List<Entities.Host> referencedHosts = permissionReader.GetAccessibleHosts(netCimEntities).Where(host => HTIds.Contains(host.HardwareTypeID)).ToList();

                   var hardwareTypes = selAcLoadHardwareTypes.Select(entity => HardwareTypeBuilder.CreateHardwareType(entity, referencedHosts.Count(h => h.HardwareTypeID == entity.ID))).ToList();

                   Log.DebugFormat("{0} hardware types listed.", hardwareTypes.Count);
                   return new ListResult<HardwareType>() { Items = hardwareTypes, NumItemsFiltered = numberOfResults, NumItemsTotal = numberOfResultsInTotal };
                }
            }
            catch (Exception e)
            {
                Log.Error("Error while reading hardware types.", e);

                throw new NetCimDataAccessException("Error while reading hardware types.", e);
            }
        }

        /// <inheritdoc/>
        public HardwareType GetHardwareType(int id)
        {
            Log.DebugFormat("Get hardware type with id '{0}'.", id);

            try
            {
                using (NetCimEntities netCimEntities = EntitiesFactory.CreateNetCimEntities())
                {
                    Entities.HardwareType hardwareType = GetHardwareTypeEntity(id, netCimEntities);

                    var referencedHosts = permissionReader.GetAccessibleHosts(netCimEntities).Where(host => host.HardwareTypeID == id).Count();

                    return HardwareTypeBuilder.CreateHardwareType(hardwareType, referencedHosts);
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error("Error while reading hardware type.", e);

                throw new NetCimDataAccessException("Error while reading hardware type.", e);
            }
        }

        #endregion

        #region Implementation of IHardwareTypeWriter

        /// <inheritdoc/>
        public int AddHardwareType(IHardwareTypeAttributes attributes)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            Log.DebugFormat("Add new hardware type. Name: '{0}'", attributes.Name);

            try
            {
                using (NetCimEntities netCimEntities = EntitiesFactory.CreateNetCimEntities())
                {
                    Entities.HardwareType entity = new Entities.HardwareType
                        {
                            Name = attributes.Name, 
                            Description = attributes.Description, 
                            CreationTime = DateTime.UtcNow
                        };
                    netCimEntities.HardwareType.Add(entity);

                    netCimEntities.SaveChanges();

                    Log.DebugFormat("Hardware type added. ID: '{0}', Name: '{1}'", entity.ID, entity.Name);

                    return entity.ID;
                }
            }
            catch (Exception e)
            {
                Log.Error("Error while adding hardware type.", e);

                throw new NetCimDataAccessException("Error while adding hardware type.", e);
            }
        }

        /// <inheritdoc/>
        public bool UpdateHardwareType(int id, IHardwareTypeAttributes attributes)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            Log.DebugFormat("Update hardware type. Name: '{0}'", attributes.Name);

            try
            {
                using (NetCimEntities netCimEntities = EntitiesFactory.CreateNetCimEntities())
                {
                    using (var transaction = netCimEntities.Database.BeginTransaction())
                    {
                        try
                        {
                            Entities.HardwareType entity = GetHardwareTypeEntity(id, netCimEntities);

                            entity.Name = attributes.Name;
                            entity.Description = attributes.Description;

                            bool entityAdded = netCimEntities.SaveChanges() > 0;
                            if (entityAdded)
                            {
                                // Start the watchdog to create a notification if a required action set is missing or 
                                // activate the NetBoot connections if all required action sets are available.
                                netCimEntities.Database.ExecuteStoredProcedureWithIdentifierListParameter("OnHardwareTypeConfigChanged", new[] { id });
                            }

                            transaction.Commit();

                            return entityAdded;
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
            catch (Exception e)
            {
                Log.Error("Error while update of hardware type.", e);

                throw new NetCimDataAccessException("Error while update of hardware type.", e);
            }
        }

        /// <inheritdoc/>
        public void DeleteHardwareTypes(IEnumerable<int> ids)
        {
            try
            {
               using (NetCimEntities netCimEntities = EntitiesFactory.CreateNetCimEntities())
               {
                    // get hardware types
                    var selHardwareTypes = (from a in ids
                                join hardwareType in netCimEntities.HardwareType on a equals hardwareType.ID
                                select hardwareType).ToList();
                    var unknownIDs = ids.Except(selHardwareTypes.Select(x=>x.ID)).ToList();
                    if (unknownIDs.Any())
                    {
                        throw new NetCimDataAccessException(string.Format("Unknown hardware type ids '{0}'.", string.Join(",", unknownIDs)));
                    }

                    // delete hardware types
                    netCimEntities.HardwareType.RemoveRange(selHardwareTypes);
                    netCimEntities.SaveChanges();
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error("Error while deleting hardware type.", e);

                throw new NetCimDataAccessException("Error while deleting hardware type.", e);
            }
        }

        #endregion

        #region Implementation of IHardwareTypeDataAccess
        
        /// <inheritdoc/>
        public bool CheckHardwareTypeIDsExist(IEnumerable<int> ids, out ICollection<int>unknownIDs)
        {
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }

            try
            {
               using (NetCimEntities netCimEntities = EntitiesFactory.CreateNetCimEntities())
               {
                   var selHardwareTypes = (from a in ids
                                join hardwareType in netCimEntities.HardwareType on a equals hardwareType.ID
                                select a).ToList();

                   unknownIDs = ids.Except(selHardwareTypes).ToList();

                   return unknownIDs.Count == 0;
               }
            }
            catch (Exception e)
            {
                throw new NetCimDataAccessException("Error while checking hardware type ids.", e);
            }
        }

        /// <inheritdoc/>
        public bool CheckHardwareTypeNameExists(string name, int? idToExclude = null)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (name.Equals(string.Empty))
            {
                throw new ArgumentException("Name cannot be empty.", "name");
            }

            Log.DebugFormat("Validate uniqueness of hardware type name '{0}'.", name);

            try
            {
                using (NetCimEntities netCimEntities = EntitiesFactory.CreateNetCimEntities())
                {
                    var exists = netCimEntities.HardwareType.Where(x => (x.ID != idToExclude) && x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)).Count() > 0;

                    Log.DebugFormat("Hardware type with name '{0}' does {1} exist.", name, exists ? "already" : "not");

                    return exists;
                }
            }
            catch (Exception e)
            {
                Log.Error("Error while validating uniqueness of hardware type name.", e);

                throw new NetCimDataAccessException("Error while validating uniqueness of hardware type name.", e);
            }
        }

        /// <inheritdoc/>
        public int GetHardwareTypeIDByName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (name.Equals(string.Empty))
            {
                throw new ArgumentException("Name cannot be empty.", "name");
            }

            Log.DebugFormat("Get ID by hardware type name '{0}'.", name);

            try
            {
                using (NetCimEntities netCimEntities = EntitiesFactory.CreateNetCimEntities())
                {
                   var hardwareType = netCimEntities.HardwareType.Where(x => x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                   if (hardwareType == null)
                   {
                       Log.DebugFormat("Hardware type with name '{0}' does not exist.", name);
                       throw new NetCimDataAccessException(string.Format("Hardware type with name '{0}' does not exist.", name));
                   }

                   return hardwareType.ID;
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error("Error while getting identifier by hardware type name.", e);

                throw new NetCimDataAccessException("Error while getting identifier by hardware type name.", e);
            }
        }

        /// <inheritdoc/>
        public bool AreHostsAssignedToHardwareTypes(IEnumerable<int> ids)
        {
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }

            try
            {
                var hardwareTypeIdsAsString = string.Join(", ", ids);
                Log.DebugFormat("Determine whether any hosts are assigned to one of the hardware types with id '{0}'.", hardwareTypeIdsAsString);

                using (NetCimEntities netCimEntities = EntitiesFactory.CreateNetCimEntities())
                {
                    var hosts = netCimEntities.Host
                                              .Where(host => ids.Contains(host.HardwareTypeID));

                    bool hostsAssignmentFound = hosts.Any();
                    if (hostsAssignmentFound)
                    {
                        // helpful when trouble-shooting
                        foreach (var host in hosts.OrderBy(h => h.HardwareTypeID))
                        {
                            Log.DebugFormat("The host '{0}' (id: {1}) is assigned to hardware type '{2}' (id: {3})",
                                            host.Name, host.ID, host.HardwareType.Name, host.HardwareTypeID);
                        }
                    }
                    else
                    {
                        Log.DebugFormat("There are no hosts assigned to hardware types with ids '{0}'", hardwareTypeIdsAsString);
                    }

                    return hostsAssignmentFound;
                }
            }
            catch (Exception e)
            {
                Log.Error("Error while determining whether any hosts are assigned to hardware type.", e);

                throw new NetCimDataAccessException("Error while determining whether any hosts are assigned to hardware type.", e);
            }
        }

        #endregion

        /// <summary>
        /// Gets all attributes of a hardware type from the database.
        /// </summary>
        /// <param name="id">The identifier of the hardware type.</param>
        /// <param name="context">The context to use which must be still open, otherwise NotSupportedException.</param>
        /// <returns>The hardware type.</returns>
        /// <exception cref="NetCimDataAccessException">Thrown if no hardware type with the given identifier exists.</exception>
        private static Entities.HardwareType GetHardwareTypeEntity(int id, NetCimEntities context)
        {
            Entities.HardwareType hardwareType = context.HardwareType.Find(id);
            if (hardwareType == null)
            {
                var message = string.Format("Hardware type with id '{0}' does not exist.", id);

                Log.Error(message);
                throw new NetCimDataAccessException(message);
            }

            return hardwareType;
        }
    }
}
