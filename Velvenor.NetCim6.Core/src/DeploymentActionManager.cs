/*
 * Coordinates deployment actions across three injected collaborators: a validator that enforces
 * business rules, a data-access object that stores and reads the actions, and an internal package
 * manager that handles the data packages each action is tied to. Every single-item or mutating
 * call validates first and touches storage only after validation passes. Adding an action ties it
 * to a package, which is either a caller-supplied one that must be new or a freshly created one.
 * Deleting removes the action first and then asks for the packages reported by the data layer to
 * be deleted, treating that cleanup as best effort.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.DeploymentActionManagement;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core
{
    internal class DeploymentActionManager : IDeploymentActionManager
    {
        #region constructor

        /// <summary>
        /// All three dependencies are required, and a null one throws before the object can be
        /// used.
        /// </summary>
        public DeploymentActionManager(IDeploymentActionValidation validation,
            IDeploymentActionDataAccess dataAccess, IInternalPackageManager packageManager)
        {
            if (validation == null)
            {
                throw new ArgumentNullException("validation");
            }
            if (dataAccess == null)
            {
                throw new ArgumentNullException("actionDataAccess");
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
        public ListResult<DeploymentAction> ListDeploymentActions(DeploymentActionFilter filter = null,
            IEnumerable<OrderDefinition<DeploymentActionPropertyName>> orderDefinitions = null, int skip = 0,
            int take = 1000)
        {
            try
            {
                // Listing forwards filter, ordering and paging untouched and runs no validation.
                // Any exception that is not a NetCimDataAccessException is wrapped in
                // NetCimException.
                return dataAccess.ListDeploymentActions(filter, orderDefinitions, skip, take);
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

        public DeploymentAction GetDeploymentAction(int id)
        {
            try
            {
                validation.ValidateGetDeploymentAction(id);
                return dataAccess.GetDeploymentAction(id);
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
        public int AddDeploymentAction(DeploymentActionAttributes attributes,
            string packageID = null)
        {
            // This check is outside the try, so the ArgumentNullException is not wrapped by the
            // catch-all below.
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }
            try
            {
                // Validation runs before any package work, so rejected attributes never cause a
                // package to be created or checked.
                validation.ValidateAddDeploymentAction(attributes);

                // A null or empty packageID means none was supplied, so a new package is created.
                // A supplied id must be reported new by the package manager, or the call fails
                // with PackageNotExistingOrNotNew before anything is stored.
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

                // The resolved packageID is stored with the action, and the id that data access
                // returns is handed back to the caller unchanged.
                var deploymentActionID = dataAccess.AddDeploymentAction(attributes, packageID);
                return deploymentActionID;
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
        public bool UpdateDeploymentAction(int id, DeploymentActionAttributes attributes)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }
            try
            {
                validation.ValidateUpdateDeploymentAction(id, attributes);
                var updated = dataAccess.UpdateDeploymentAction(id, attributes);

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

        /// <exception cref="NetCimException"></exception>
        public void DeleteDeploymentAction(int id)
        {
            try
            {
                validation.ValidateDeleteDeploymentAction(id);
                List<string> packageIDsToDelete;
                // Data access deletes by list, so the single id is wrapped in a one-element list.
                // That call reports, through the out parameter, which package ids are to be
                // removed.
                var ids = new List<int> { id };

                dataAccess.DeleteDeploymentAction(ids, out packageIDsToDelete);
                // Package cleanup runs only after the action has been deleted, and its failures
                // are swallowed. The caller therefore sees success even if some packages remain.
                try
                {
                    // Even if errors occur while deleting Data-Packages, deletion of Deployment-Action is considered to be completed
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

        private readonly IDeploymentActionValidation validation;
        private readonly IDeploymentActionDataAccess dataAccess;
        private readonly IInternalPackageManager packageManager;

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
