using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.DriverCollectionManagement;
using Velvenor.NetCim6.Entities;
using log4net;
using DriverCollection = Velvenor.NetCim6.Common.DriverCollectionManagement.DriverCollection;

namespace Velvenor.NetCim6.DataAccess
{
    internal class DriverCollectionDataAccess : IDriverCollectionDataAccess
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ListResult<DriverCollection> ListDriverCollections(DriverCollectionFilter filter = null, IEnumerable<OrderDefinition<DriverCollectionPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            Log.Debug("List driver collections.");

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    IQueryable<Entities.DriverCollection> driverCollections = null;

                    string condition = DriverCollectionListingHelper.Instance.CreateConditionString(filter);
                    string orderBy = DriverCollectionListingHelper.Instance.CreateOrderingString(orderDefinitions);

                    int numItemsTotal = 0;
                    int numItemsFiltered = 0;

                    if (!string.IsNullOrEmpty(condition))
                    {
                        driverCollections = (context
                                                .DriverCollection
                                                .Join(
                                                    context.HardwareType,
                                                    driverCollection => driverCollection.HardwareTypeID,
                                                    hardwareType => hardwareType.ID,
                                                    (driverCollection, hardwareType) => new
                                                    {
                                                        DriverCollection = driverCollection,
                                                        HardwareType = hardwareType
                                                    })
                                                .Where(condition)
                                                .Select(x => x.DriverCollection)
                                                .Distinct())
                                                .OrderBy(orderBy);

                        numItemsTotal = context.DriverCollection.Count();

                        numItemsFiltered = driverCollections.Count();
                    }
                    else
                    {
                        driverCollections = context.DriverCollection.OrderBy(orderBy);

                        numItemsTotal = driverCollections.Count();
                        numItemsFiltered = numItemsTotal;
                    }

                    List<DriverCollection> driverCollectionList = (driverCollections
                                                                    .Include(x => x.HardwareType)
                                                                    .Include(x => x.Package)
                                                                    .Skip(skip)
                                                                    .Take(take)
                                                                    .ToList()
                                                                    .Select(x => DriverCollectionBuilder.CreateDriverCollection(x))).ToList();

                    Log.DebugFormat("{0} driver collections listed.", driverCollectionList.Count);

                    return new ListResult<DriverCollection>()
                    {
                        Items = driverCollectionList,
                        NumItemsTotal = numItemsTotal,
                        NumItemsFiltered = numItemsFiltered
                    };
                }
            }
            catch (Exception e)
            {
                throw new NetCimDataAccessException("Error while reading driver collections.", e);
            }
        }

        public DriverCollection GetDriverCollection(int id)
        {
            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    return DriverCollectionBuilder.CreateDriverCollection(GetDriverCollectionEntity(id, context));
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new NetCimDataAccessException("Error while reading driver collection.", e);
            }
        }

        public int AddDriverCollection(DriverCollectionAttributes attributes, string packageID)
        {
            if (attributes == null) throw new ArgumentNullException("attributes");

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    context
                        .HardwareType
                        .SingleOrDefault(x => x.ID == attributes.HardwareTypeID);

                    var driverCollectionEntity = new Entities.DriverCollection()
                    {
                        HardwareTypeID = attributes.HardwareTypeID,
                        OSVersion = (int)attributes.OSVersion,
                        OSArchitecture = (int)attributes.OSArchitecture,
                        PackageID = packageID,
                        CreationTime = DateTime.UtcNow
                    };

                    context.DriverCollection.Add(driverCollectionEntity);

                    context.SaveChanges();

                    return driverCollectionEntity.ID;
                }
            }
            catch (Exception e)
            {
                throw new NetCimDataAccessException("Error while adding driver collection.", e);
            }
        }

        public bool UpdateDriverCollection(int id, DriverCollectionAttributes attributes)
        {
            if (attributes == null) throw new ArgumentNullException("attributes");

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    using (var transaction = context.Database.BeginTransaction())
                    {
                        try
                        {
                            Entities.DriverCollection entity = GetDriverCollectionEntity(id, context);

                            entity.HardwareTypeID = attributes.HardwareTypeID;
                            entity.OSVersion = (int)attributes.OSVersion;
                            entity.OSArchitecture = (int)attributes.OSArchitecture;

                            bool result = context.SaveChanges() > 0;

                            if (result)
                            {
                                context.Database.ExecuteStoredProcedureWithIdentifierListParameter("OnDriverCollectionConfigChanged", new int[] { id });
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
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new NetCimDataAccessException("Error while updating driver collection.", e);
            }
        }

        public void DeleteDriverCollections(IEnumerable<int> ids, out List<string> packageIDs)
        {
            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    List<Entities.DriverCollection> driverCollections = (ids
                                                                        .Join(
                                                                            context.DriverCollection,
                                                                            a => a,
                                                                            b => b.ID,
                                                                            (a,b) => b))
                                                                        .ToList();

                    var unknownIDs = ids.Except(driverCollections.Select(x => x.ID)).ToList();

                    if (unknownIDs.Any())
                    {
                        throw new NetCimDataAccessException(String.Format("Unknown driver collection ids '{0}'.", String.Join(",", unknownIDs)));
                    }

                    packageIDs = driverCollections.Select(x => x.PackageID).ToList();

                    context.DriverCollection.RemoveRange(driverCollections);

                    context.SaveChanges();
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new NetCimDataAccessException("Error while deleting driver collections.", e);
            }
        }

        public bool CheckDriverCollectionIDsExist(IEnumerable<int> ids, out ICollection<int> unknownIDs)
        {
            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    List<int> knownIDs = (
                                          ids
                                          .Join(
                                              context.DriverCollection,
                                              a => a,
                                              b => b.ID,
                                              (a,b) => a))
                                          .ToList();

                    unknownIDs = ids.Except(knownIDs).ToList();

                    return unknownIDs.Count == 0;
                }
            }
            catch (Exception e)
            {
                throw new NetCimDataAccessException("Error while checking driver collection ids.", e);
            }
        }

        public bool CheckDriverCollectionExists(int hardwareTypeID, OSVersion operatingSystem, OSArchitecture architecture, int? idExclude = null)
        {
            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    Entities.DriverCollection driverCollection = (context
                                                            .DriverCollection
                                                            .SingleOrDefault(x => x.HardwareTypeID == hardwareTypeID
                                                                     && x.OSVersion == (int)operatingSystem
                                                                     && x.OSArchitecture == (int)architecture));

                    return (!idExclude.HasValue && driverCollection != null)
                        || (idExclude.HasValue && driverCollection != null && driverCollection.ID != idExclude.Value);
                }
            }
            catch (Exception e)
            {
                throw new NetCimDataAccessException("Error while checking driver collection is unique.", e);
            }
        }

        private static Entities.DriverCollection GetDriverCollectionEntity(int id, NetCimEntities context)
        {
            Entities.DriverCollection driverCollection = context.DriverCollection.Find(id);

            if (driverCollection == null)
            {
                throw new NetCimDataAccessException(String.Format("Driver collection with id '{0}' does not exist.", id));
            }

            return driverCollection;
        }
    }
}
