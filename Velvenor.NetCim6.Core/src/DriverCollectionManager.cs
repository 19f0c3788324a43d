/*
 * Coordinates driver collections through an injected validator, a data-access object and an
 * internal package manager. Single-item reads and all writes are validated before storage is
 * touched, while listing goes straight to data access. Adding ties the collection to a package,
 * either a supplied one that the package manager reports as new or one it creates on the spot.
 * Deleting accepts several ids at once, validates them as a group, deletes them in one data-access
 * call and then deletes the packages that call reports, ignoring failures in that last step.
 * Exceptions outside the family each method rethrows are wrapped in NetCimException with the
 * original kept as inner exception.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.DriverCollectionManagement;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core
{
    internal class DriverCollectionManager : IDriverCollectionManager
    {
        #region constructor

        /// <summary>
        /// A null dependency throws at once, so the methods below never need to check the fields.
        /// </summary>
        public DriverCollectionManager(IDriverCollectionValidation validation,
            IDriverCollectionDataAccess dataAccess, IInternalPackageManager packageManager)
        {
            if (validation == null)
            {
                throw new ArgumentNullException("validation");
            }
            if (dataAccess == null)
            {
                throw new ArgumentNullException("dataAccess");
            }
            if (packageManager == null)
            {
                throw new ArgumentNullException("packageManager");
            }
            this.validation = validation;
            this.dataAccess = dataAccess;
            this.packageManager = packageManager;
        }

        #endregion

        #region public methods

        /// <exception cref="NetCimException"></exception>
        /// <exception cref="NetCimDataAccessException"></exception>
        public ListResult<DriverCollection> ListDriverCollections(DriverCollectionFilter filter = null,
            IEnumerable<OrderDefinition<DriverCollectionPropertyName>> orderDefinitions = null, int skip = 0,
            int take = 1000)
        {
            try
            {
                // With the defaults, the request is for items from offset 0, up to 1000.
                // Exceptions other than NetCimDataAccessException are wrapped.
                return dataAccess.ListDriverCollections(filter, orderDefinitions, skip, take);
            }
            catch (NetCimDataAccessException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        public DriverCollection GetDriverCollection(int id)
        {
            try
            {
                // Validation rejects a non-positive or unknown id before data access is asked for
                // it.
                validation.ValidateGetDriverCollection(id);
                return dataAccess.GetDriverCollection(id);
            }
            catch (NetCimException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="NetCimException"></exception>
        public int AddDriverCollection(DriverCollectionAttributes attributes, string packageID = null)
        {
            // This check is outside the try, so callers get a plain ArgumentNullException rather
            // than a wrapped one.
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            try
            {
                validation.ValidateAddDriverCollection(attributes);

                // An empty id counts the same as null, and both lead to CreatePackage, whose id is
                // then stored with the collection. A non-empty id that is not new fails with
                // PackageNotExistingOrNotNew before anything is written.
                if (!string.IsNullOrEmpty(packageID))
                {
                    if (!packageManager.IsPackageNew(packageID))
                    {
                        throw new NetCimBusinessException("PackageNotExistingOrNotNew");
                    }
                }
                else
                {
                    packageID = packageManager.CreatePackage();
                }

                var driverCollectionID = dataAccess.AddDriverCollection(attributes, packageID);
                return driverCollectionID;
            }
            catch (NetCimException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="NetCimException"></exception>
        public bool UpdateDriverCollection(int id, DriverCollectionAttributes attributes)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }
            try
            {
                validation.ValidateUpdateDriverCollection(id, attributes);

                // The data layer's result is returned as is. Validation has already confirmed that
                // the id exists and that the reader reported no clash on hardware type, OS version
                // and OS architecture.
                var updated = dataAccess.UpdateDriverCollection(id, attributes);
                return updated;
            }
            catch (NetCimException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="NetCimException"></exception>
        public void DeleteDriverCollection(params int[] ids)
        {
            // Because ids is a params array, a call with no arguments gives an empty array rather
            // than null, so only an explicit null array reaches this check.
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }
            try
            {
                // All ids are validated before any is deleted, so one bad id fails the whole call
                // and this call removes nothing.
                validation.ValidateDeleteDriverCollections(ids);

                List<string> packageIDsToDelete;
                dataAccess.DeleteDriverCollections(ids, out packageIDsToDelete);

                // This runs only after the collections have been deleted, and any error here is
                // swallowed, so package cleanup never turns a completed deletion into a failure.
                try
                {
                    // Even if errors occur while deleting Data-Packages, deletion of Driver-Collections is considered to be completed
                    packageManager.DeletePackages(packageIDsToDelete);
                }
                catch (Exception ex)
                {
                    // Do nothing here
                }
            }
            catch (NetCimException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        #endregion

        #region private fields

        private readonly IDriverCollectionValidation validation;
        private readonly IDriverCollectionDataAccess dataAccess;
        private readonly IInternalPackageManager packageManager;

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
