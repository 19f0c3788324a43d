/*
 * Puts business rules in front of deployment sequence storage. Each call except listing first runs
 * the matching check on the injected validation object, then passes the same arguments to the data
 * access object and returns its result unchanged. A failed check throws before any storage call,
 * so no partial change is made. Exceptions of the expected NetCim types pass through untouched,
 * and any other exception is wrapped in a NetCimException with the original kept as the inner
 * exception.
 */
using System;
using System.Reflection;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.DeploymentSequenceManagement;
using Velvenor.NetCim6.DataAccess;
using System.Collections.Generic;

namespace Velvenor.NetCim6.Core.DeploymentSequenceManagement
{
    internal class DeploymentSequenceManager : IDeploymentSequenceManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IDeploymentSequenceValidation validation;
        private readonly IDeploymentSequenceDataAccess deploymentSequenceDataAccess;

        /// <summary>
        /// Both collaborators are required and are checked here, so the other methods never need to
        /// test them for null.
        /// </summary>
        public DeploymentSequenceManager(IDeploymentSequenceValidation validation, IDeploymentSequenceDataAccess deploymentSequenceDataAccess)
        {
            if (validation == null) throw new ArgumentNullException("validation");
            if (deploymentSequenceDataAccess == null) throw new ArgumentNullException("deploymentSequenceDataAccess");

            this.validation = validation;
            this.deploymentSequenceDataAccess = deploymentSequenceDataAccess;
        }

        /// <summary>
        /// Listing runs no validation: a null filter or null ordering is passed straight on, and
        /// the default page of skip 0, take 1000 is what the data access layer receives.
        /// </summary>
        public ListResult<DeploymentSequence> ListDeploymentSequences(DeploymentSequenceFilter filter = null, IEnumerable<OrderDefinition<DeploymentSequencePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            try
            {
                return deploymentSequenceDataAccess.ListDeploymentSequences(filter, orderDefinitions, skip, take);
            }
            catch (NetCimDataAccessException)
            {
                // A bare throw keeps the original exception type and stack trace, so callers can
                // still catch data access failures by type.
                throw;
            }
            catch (Exception ex) // Should never happen...
            {
                // Any other failure becomes a NetCimException that keeps the original as its inner
                // exception.
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        public DeploymentSequence GetDeploymentSequence(int id)
        {
            try
            {
                // The check runs first, so a non-positive or unknown ID is rejected before any
                // read is attempted.
                validation.ValidateGetDeploymentSequence(id);
                return deploymentSequenceDataAccess.GetDeploymentSequence(id);
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception ex) // Should never happen...
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        public int AddDeploymentSequence(DeploymentSequenceAttributes attributes)
        {
            // This check sits outside the try block, so the ArgumentNullException reaches the
            // caller as-is instead of being wrapped.
            if (attributes == null) throw new ArgumentNullException("attributes");
            try
            {
                // If validation throws, the data access add is never reached and nothing is
                // stored.
                validation.ValidateAddDeploymentSequence(attributes);
                return deploymentSequenceDataAccess.AddDeploymentSequence(attributes);
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception ex) // Should never happen...
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        public bool UpdateDeploymentSequence(int id, DeploymentSequenceAttributes attributes)
        {
            if (attributes == null) throw new ArgumentNullException("attributes");

            try
            {
                validation.ValidateUpdateDeploymentSequence(id, attributes);
                // The bool comes straight from the data access layer and is not interpreted here.
                return deploymentSequenceDataAccess.UpdateDeploymentSequence(id, attributes);
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception ex) // Should never happen...
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        public void DeleteDeploymentSequence(int id)
        {
            try
            {
                // Delete validation also refuses a sequence that is still linked to any host
                // group, so the delete only runs for unreferenced sequences.
                validation.ValidateDeleteDeploymentSequence(id);
                deploymentSequenceDataAccess.DeleteDeploymentSequence(id);
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception ex) // Should never happen...
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }
    }
}
