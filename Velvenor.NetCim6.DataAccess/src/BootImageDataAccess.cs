/*
 * Reads and writes boot image rows for the common layer, and each public call opens its own
 * NetCimEntities context. BootImageBuilder converts entities to the common BootImage type. Listing
 * turns a filter and ordering into dynamic LINQ strings through BootImageListingHelper and then
 * pages the result. Add, set-default and update run in an explicit transaction. Inside it they
 * clear the flag on the current default row before setting it on the target, which keeps a single
 * default row. Unexpected errors are logged and wrapped in NetCimDataAccessException, and most
 * methods let an existing NetCimDataAccessException through unchanged.
 */
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.BootImageManagement;
using Velvenor.NetCim6.Entities;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using BootImage = Velvenor.NetCim6.Common.BootImageManagement.BootImage;

namespace Velvenor.NetCim6.DataAccess
{
    internal class BootImageDataAccess : IBootImageDataAccess
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #region IBootImageDataAccess Members

        /// <summary>
        /// With the default arguments at most 1000 items come back. NumItemsTotal counts every row,
        /// and NumItemsFiltered counts the rows that match the filter. For example, with 50 rows,
        /// 12 matching, skip 10 and take 5, Items has 2 entries, NumItemsFiltered is 12 and
        /// NumItemsTotal is 50.
        /// </summary>
        public ListResult<BootImage> ListBootImages(BootImageFilter filter = null, IEnumerable<OrderDefinition<BootImagePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            Log.Debug("List boot images.");
            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    IQueryable<Entities.BootImage> query = null;
                    string whereClause = BootImageListingHelper.Instance.CreateConditionString(filter);
                    // Both branches apply this ordering before Skip, because Entity Framework
                    // accepts Skip only on sorted input.
                    string orderByClause = BootImageListingHelper.Instance.CreateOrderingString(orderDefinitions);
                    int numItemsTotal = 0;
                    int numItemsFiltered = 0;
                    // An empty condition string means no filtering, so a single count query serves
                    // as both the total and the filtered count.
                    if (!String.IsNullOrEmpty(whereClause))
                    {
                        // The string overloads of Where and OrderBy from System.Linq.Dynamic.Core
                        // parse the clauses at run time. A malformed clause throws here and is
                        // wrapped by the catch below.
                        query = context.BootImage.Where(whereClause).OrderBy(orderByClause);
                        numItemsTotal = context.BootImage.Count();
                        numItemsFiltered = query.Count();
                    }
                    else
                    {
                        query = context.BootImage.OrderBy(orderByClause);
                        numItemsTotal = query.Count();
                        numItemsFiltered = numItemsTotal;
                    }

                    // Query only the relevant boot images so we don't have to load all of them in memory.
                    List<BootImage> bootImages = query
                        .Include(x => x.Package)
                        .Skip(skip)
                        .Take(take)
                        .ToList()
                        .Select(x => BootImageBuilder.CreateBootImage(x))
                        .ToList();
                    Log.DebugFormat("{0} boot images listed.", bootImages.Count);

                    return new ListResult<BootImage>() { Items = bootImages, NumItemsFiltered = numItemsFiltered, NumItemsTotal = numItemsTotal };
                }
            }
            catch (Exception e)
            {
                // This catch has no separate clause for NetCimDataAccessException, so every
                // exception from this method arrives wrapped in a new one.
                Log.Error("Error while reading boot images.", e);
                throw new NetCimDataAccessException("Error while reading boot images.", e);
            }
        }

        /// <summary>
        /// Returns null when no row has IsDefault set. SingleOrDefault throws if more than one row
        /// is flagged, and that error is wrapped as a NetCimDataAccessException.
        /// </summary>
        public BootImage GetDefaultBootImage()
        {
            Log.DebugFormat("Get default boot image.");
            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    Entities.BootImage bootImage = context.BootImage.SingleOrDefault(x => x.IsDefault);

                    BootImage defaultBootImage = null;
                    if (bootImage != null)
                    {
                        defaultBootImage = BootImageBuilder.CreateBootImage(bootImage);
                    }
                    return defaultBootImage;
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error("Error while reading default boot image.", e);
                throw new NetCimDataAccessException("Error while reading default boot image.", e);
            }
        }

        public BootImage GetBootImage(int id)
        {
            Log.DebugFormat("Get boot image with id '{0}'.", id);
            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // For an unknown id, GetBootImageEntity throws a NetCimDataAccessException,
                    // which the next catch rethrows with its message intact.
                    return BootImageBuilder.CreateBootImage(GetBootImageEntity(id, context));
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error("Error while reading boot image.", e);
                throw new NetCimDataAccessException("Error while reading boot image.", e);
            }
        }

        /// <summary>
        /// When isDefault is true, the previous default loses its flag in the same transaction that
        /// inserts the new row.
        /// </summary>
        public int AddBootImage(IBootImageAttributes attributes, string packageID, bool isDefault)
        {
            if ((attributes as object) == null)
            {
                throw new ArgumentNullException("attributes");
            }
            Log.DebugFormat("Add new boot image. Name: '{0}'", attributes.Name);
            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    using (DbContextTransaction transaction = context.Database.BeginTransaction())
                    {
                        try
                        {
                            // Remove 'default' attribute of currently possible existing default boot image.
                            if (isDefault)
                            {
                                Entities.BootImage bootImage = context.BootImage.SingleOrDefault(x => x.IsDefault);
                                if (bootImage != null)
                                {
                                    bootImage.IsDefault = false;
                                }
                            }

                            // Save new boot image.
                            Entities.BootImage bootImageToAdd = BootImageBuilder.CreateBootImageEntity(attributes, packageID, isDefault);
                            context.BootImage.Add(bootImageToAdd);
                            // The ID is read only after SaveChanges, so it holds any key that the
                            // database generated for the new row.
                            context.SaveChanges();
                            transaction.Commit();

                            Log.DebugFormat("Boot image added. ID: '{0}', Name: '{1}', PackageID: '{2}'", bootImageToAdd.ID, bootImageToAdd.Name, packageID);
                            return bootImageToAdd.ID;
                        }
                        catch (Exception)
                        {
                            // The rollback undoes the cleared default flag as well, and the outer
                            // catch then wraps the error. This method has no pass-through clause,
                            // so even a NetCimDataAccessException is wrapped again.
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Error while adding boot image.", e);
                throw new NetCimDataAccessException("Error while adding boot image.", e);
            }
        }

        /// <summary>
        /// The result is true when SaveChanges reports at least one written row.
        /// </summary>
        public bool SetBootImageAsDefault(int id)
        {
            Log.DebugFormat("Set boot image with id '{0}' as default.", id);
            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    using (DbContextTransaction transaction = context.Database.BeginTransaction())
                    {
                        try
                        {
                            // Remove 'default' attribute of currently default boot image.
                            Entities.BootImage bootImage = context.BootImage.SingleOrDefault(x => x.IsDefault);
                            if (bootImage != null)
                            {
                                bootImage.IsDefault = false;
                            }
                            // An unknown id throws here, after the old default was cleared in
                            // memory only. The rollback and the pass-through catch leave the
                            // database unchanged and keep the original message.
                            Entities.BootImage newDefaultBootImage = GetBootImageEntity(id, context);
                            newDefaultBootImage.IsDefault = true;
                            int rowsAffected = context.SaveChanges();
                            transaction.Commit();
                            return rowsAffected > 0;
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
                Log.Error("Error while setting boot image as default.", e);
                throw new NetCimDataAccessException("Error while setting boot image as default.", e);
            }
        }

        /// <summary>
        /// Only Name, Description and IsDefault change, and the package is left as it is. Passing
        /// isDefault false for the image that is currently default clears its flag, which leaves no
        /// default image at all.
        /// </summary>
        public bool UpdateBootImage(int id, IBootImageAttributes attributes, bool isDefault)
        {
            if ((attributes as object) == null)
            {
                throw new ArgumentNullException("attributes");
            }
            Log.DebugFormat("Update boot image. Name: '{0}'", attributes.Name);
            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    using (DbContextTransaction transaction = context.Database.BeginTransaction())
                    {
                        try
                        {
                            // Remove 'default' attribute of currently default boot image.
                            if (isDefault)
                            {
                                Entities.BootImage bootImage = context.BootImage.SingleOrDefault(x => x.IsDefault);
                                if (bootImage != null)
                                {
                                    bootImage.IsDefault = false;
                                }
                            }

                            // Update boot image.
                            Entities.BootImage bootImageToUpdate = GetBootImageEntity(id, context);
                            bootImageToUpdate.Name = attributes.Name;
                            bootImageToUpdate.Description = attributes.Description;
                            bootImageToUpdate.IsDefault = isDefault;
                            int rowsAffected = context.SaveChanges();
                            transaction.Commit();

                            // The result is false when SaveChanges reports no written rows.
                            return rowsAffected > 0;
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
                Log.Error("Error while update of boot image.", e);
                throw new NetCimDataAccessException("Error while update of boot image.", e);
            }
        }

        /// <summary>
        /// All ids must exist or nothing is deleted. For example, ids {1, 2, 9} with rows 1 and 2
        /// throws "Unknown boot image ids '9'." before anything is removed. In that case packageIDs
        /// is not assigned for the caller.
        /// </summary>
        public void DeleteBootImages(IEnumerable<int> ids, out List<string> packageIDs)
        {
            // ids is enumerated several times here and below (log, join, except, count), so a lazy
            // sequence is evaluated again each time.
            Log.DebugFormat("Delete boot images '{0}'.", String.Join(",", ids));
            try
            {
                // Boot image entity must be loaded first so that all of its related navigation properties are populated.
                // Only like this entity framework can ensure that, when removing it, all possible existing navigation properties stored
                // within transient state are also removed properly.
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // Load boot images.
                    List<Entities.BootImage> bootImages = ids.Join(context.BootImage, a => a, b => b.ID, (a, b) => b).ToList();

                    // Check if all of ids have been matched.
                    List<int> unknownBootImageIDs = ids.Except(bootImages.Select(x => x.ID)).ToList();
                    if (unknownBootImageIDs.Any())
                    {
                        string errorMessage = String.Format("Unknown boot image ids '{0}'.", String.Join(",", unknownBootImageIDs));
                        Log.Error(errorMessage);
                        throw new NetCimDataAccessException(errorMessage);
                    }

                    // Get package ids to use later for deleting package files.
                    packageIDs = bootImages.Select(x => x.PackageID).ToList();

                    // Delete boot images.
                    context.BootImage.RemoveRange(bootImages);
                    context.SaveChanges();
                    // This count includes duplicate ids, so it can be larger than the number of
                    // rows removed.
                    Log.DebugFormat("{0} boot images were deleted.", ids.Count());
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error("Error while deleting boot image.", e);
                throw new NetCimDataAccessException("Error while deleting boot image.", e);
            }
        }

        /// <summary>
        /// Duplicates are removed first so that they cannot make the counts differ. For example,
        /// {3, 3, 5} becomes {3, 5}. If only row 3 exists, existingIDs is [3], the counts are 1 and
        /// 2, and the result is false with unknownBootImageIDs [5]. This method has no try block of
        /// its own, because GetExistingIDs already wraps database errors.
        /// </summary>
        public bool BootImagesExist(IEnumerable<int> ids, out ICollection<int> unknownBootImageIDs)
        {
            ids = ids.Distinct();
            bool bootImagesExist;

            ICollection<int> existingIDs = GetExistingIDs(ids);
            if (existingIDs.Count == ids.Count())
            {
                Log.Debug("All boot images are existing.");
                bootImagesExist = true;
                unknownBootImageIDs = new List<int>();
            }
            else
            {
                Log.Debug("Not all boot images are existing.");
                bootImagesExist = false;
                unknownBootImageIDs = ids.Except(existingIDs).ToList();
            }

            return bootImagesExist;
        }

        /// <summary>
        /// idToExclude skips the row with that ID, so an image that keeps its own name is not
        /// reported as a clash. A null name or an empty name is rejected before any query, while a
        /// name made only of whitespace is passed through.
        /// </summary>
        public bool BootImageNameExists(string name, int? idToExclude)
        {
            if ((name as object) == null)
            {
                throw new ArgumentNullException("name");
            }
            if (name.Equals(String.Empty))
            {
                throw new ArgumentException("Name cannot be empty.", "name");
            }

            Log.DebugFormat("Validate uniqueness of boot image name '{0}'.", name);
            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // Despite its name, count is a bool that is true when at least one other row
                    // has the name.
                    bool count = context.BootImage.Where(x => x.ID != idToExclude && x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)).Count() > 0;

                    Log.DebugFormat("Boot image with name '{0}' does {1} exist.", name, count ? "already" : "not");

                    return count;
                }
            }
            catch (Exception e)
            {
                Log.Error("Error while validating uniqueness of boot image name.", e);
                throw new NetCimDataAccessException("Error while validating uniqueness of boot image name.", e);
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Loads a tracked entity from the caller's context, so the caller can change it and save
        /// it inside its own transaction. A missing id raises NetCimDataAccessException, which the
        /// calling methods rethrow without wrapping.
        /// </summary>
        private static Entities.BootImage GetBootImageEntity(int id, NetCimEntities context)
        {
            Entities.BootImage bootImage = context.BootImage.FirstOrDefault(x => x.ID == id);
            if (bootImage == null)
            {
                string errorMessage = String.Format("Boot image with id '{0}' does not exist.", id);
                Log.Error(errorMessage);
                throw new NetCimDataAccessException(errorMessage);
            }
            return bootImage;
        }

        /// <summary>
        /// Returns the requested ids that match a row. As in DeleteBootImages, the join runs in
        /// memory over all boot image rows. A requested id appears once per occurrence in the
        /// input, and the caller has already removed duplicates.
        /// </summary>
        private ICollection<int> GetExistingIDs(IEnumerable<int> ids)
        {
            Log.DebugFormat("Check which boot image ids are existing.");
            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    List<int> existingIDs = ids.Join(context.BootImage, id => id, bootImage => bootImage.ID, (id, bootImage) => id).ToList();

                    Log.DebugFormat("{0} of {1} boot images are existing.", existingIDs.Count, ids.Count());

                    return existingIDs;
                }
            }
            catch (Exception e)
            {
                Log.Error("Error while checking which boot image ids are existing.", e);
                throw new NetCimDataAccessException("Error while checking which boot image ids are existing.", e);
            }
        }

        #endregion
    }
}
