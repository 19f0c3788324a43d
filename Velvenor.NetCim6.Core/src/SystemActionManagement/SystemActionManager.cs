/*
 * Coordinates system action operations by putting validation, data access and package handling in
 * front of callers. Listing goes straight to data access. The other operations validate first and
 * then call data access, and adding and deleting also work with the package manager. Exceptions
 * are routed the same way each time: selected NetCim exception types are rethrown unchanged, and
 * anything else is logged and wrapped in a NetCimException with a matching message.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.SystemActionManagement;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core.SystemActionManagement
{
    internal class SystemActionManager : ISystemActionManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ISystemActionValidation validation;
        private readonly ISystemActionDataAccess dataAccess;
        private readonly IInternalPackageManager packageManager;

        /// <summary>
        /// Null dependencies are rejected here, at construction, instead of surfacing later as
        /// NullReferenceExceptions inside the wrapped catch blocks.
        /// </summary>
        public SystemActionManager(ISystemActionValidation validation, ISystemActionDataAccess dataAccess, IInternalPackageManager packageManager)
        {
            if (validation == null)
            {
                throw new ArgumentNullException(nameof(validation));
            }

            if (dataAccess == null)
            {
                throw new ArgumentNullException(nameof(dataAccess));
            }

            if (packageManager == null)
            {
                throw new ArgumentNullException(nameof(packageManager));
            }

            this.validation = validation;
            this.dataAccess = dataAccess;
            this.packageManager = packageManager;
        }

        /// <summary>
        /// Filter, ordering, skip and take pass through unchanged, so a call with no arguments asks
        /// data access for the first 1000 rows. Only NetCimDataAccessException is rethrown as is.
        /// Every other exception is logged and wrapped.
        /// </summary>
        public ListResult<SystemAction> ListSystemActions(SystemActionFilter filter = null, IEnumerable<OrderDefinition<SystemActionPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            try
            {
                return dataAccess.ListSystemActions(filter, orderDefinitions, skip, take);
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error("An unexpected exception occurred while listing system actions.", e);
                throw new NetCimException("An unexpected exception occurred while listing system actions.", e);
            }
        }

        public SystemAction GetSystemAction(int id)
        {
            try
            {
                // Validation runs before the read. An id of 0 or below, or one the reader does not
                // know, therefore fails before data access is reached.
                this.validation.ValidateGetSystemAction(id);
                return this.dataAccess.GetSystemAction(id);
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error("An unexpected exception occurred while getting system action.", e);
                throw new NetCimException("An unexpected exception occurred while getting system action.", e);
            }
        }

        public int AddSystemAction(SystemActionAttributes attributes, string packageID = null)
        {
            // The null check sits outside the try block, so callers get a plain
            // ArgumentNullException rather than a wrapped NetCimException.
            if (attributes == null)
            {
                throw new ArgumentNullException(nameof(attributes));
            }

            try
            {
                this.validation.ValidateAddSystemAction(attributes);
                // A caller-supplied package must exist and still be new, or a business exception
                // is thrown. A null or empty packageID is treated alike: AddSystemAction(attrs)
                // and AddSystemAction(attrs, "") both create a new package and store the action
                // under its ID.
                if (!string.IsNullOrEmpty(packageID))
                {
                    if (!this.packageManager.IsPackageNew(packageID))
                    {
                        throw new NetCimBusinessException("PackageNotExistingOrNotNew");
                    }
                }
                else
                {
                    packageID = this.packageManager.CreatePackage();
                }
            
                // Returns whatever int data access reports for the added action.
                return this.dataAccess.AddSystemAction(attributes, packageID);
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error("An unexpected exception occurred while adding system action.", e);
                throw new NetCimException("An unexpected exception occurred while adding system action.", e);
            }
        }

        public bool UpdateSystemAction(int id, SystemActionAttributes attributes)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException(nameof(attributes));
            }

            try
            {
                // The update id is passed on so the name-uniqueness check can ignore this action's
                // own current name.
                this.validation.ValidateUpdateSystemAction(id, attributes);
                return this.dataAccess.UpdateSystemAction(id, attributes);
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error("An unexpected exception occurred while updating system action.", e);
                throw new NetCimException("An unexpected exception occurred while updating system action.", e);
            }
        }

        /// <summary>
        /// The order matters: validate the ids, delete the actions, then delete the packages that
        /// data access reports through packageNames.
        /// </summary>
        public void DeleteSystemActions(params int[] ids)
        {
            try
            {
                this.validation.ValidateDeleteSystemActions(ids);
                List<string> packageNames;
                this.dataAccess.DeleteSystemActions(ids, out packageNames);
                // Exceptions from package cleanup are discarded without logging. Once the actions
                // are deleted the call completes normally, even if their packages remain.
                try
                {
                    this.packageManager.DeletePackages(packageNames);
                }
                catch (Exception)
                {
                }
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error("An unexpected exception occurred while deleting system actions.", e);
                throw new NetCimException("An unexpected exception occurred while deleting system actions.", e);
            }
        }
    }
}
