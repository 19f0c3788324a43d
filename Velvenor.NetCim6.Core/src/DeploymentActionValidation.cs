/*
 * Enforces the business rules for reading, adding, updating and deleting deployment actions. A
 * deployment action reader answers existence and name checks, and a deployment sequence reader
 * finds sequences that still use an action. Each public method chains private checks, with local
 * checks on id range and attributes first and reader-backed checks after, and the first failure
 * throws a NetCimBusinessException keyed by the rule. An action name that the reader reports as
 * existing is rejected, and deletion is refused while any sequence is listed for the action.
 */
using System;
using System.Linq;
using System.Reflection;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.DeploymentActionManagement;
using Velvenor.NetCim6.Common.DeploymentSequenceManagement;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core
{
    internal class DeploymentActionValidation : IDeploymentActionValidation
    {
        #region constructor

        /// <summary>
        /// Both readers are required, and a null one throws ArgumentNullException naming that
        /// parameter.
        /// </summary>
        public DeploymentActionValidation(IDeploymentActionReader deploymentActionReader,
            IDeploymentSequenceReader deploymentSequenceReader)
        {
            if (deploymentActionReader == null)
            {
                throw new ArgumentNullException("deploymentActionReader");
            }
            if (deploymentSequenceReader == null)
            {
                throw new ArgumentNullException("deploymentSequenceReader");
            }
            this.deploymentActionReader = deploymentActionReader;
            this.deploymentSequenceReader = deploymentSequenceReader;
        }

        #endregion

        #region public methods

        /// <exception cref="NetCimBusinessException">'UnknownDeploymentActionID'</exception>
        /// <exception cref="NetCimBusinessException">'InvalidDeploymentActionID'</exception>
        public void ValidateGetDeploymentAction(int id)
        {
            CheckValidID(id);
            CheckIDExists(id);
        }

        /// <exception cref="NetCimBusinessException">'InvalidDeploymentActionAttributes'</exception>
        /// <exception cref="NetCimBusinessException">'DeploymentActionNameAlreadyExists'</exception>
        public void ValidateAddDeploymentAction(DeploymentActionAttributes attributes)
        {
            // Add has no id yet, so only attribute validity and the name check run, and no id is
            // excluded.
            CheckValidAttributes(attributes);
            CheckAttributes(attributes);
        }

        /// <exception cref="NetCimBusinessException">'UnknownDeploymentActionID'</exception>
        /// <exception cref="NetCimBusinessException">'InvalidDeploymentActionID'</exception>
        /// <exception cref="NetCimBusinessException">'InvalidDeploymentActionAttributes'</exception>
        /// <exception cref="NetCimBusinessException">'DeploymentActionNameAlreadyExists'</exception>
        public void ValidateUpdateDeploymentAction(int id, DeploymentActionAttributes attributes)
        {
            CheckValidID(id);
            CheckValidAttributes(attributes);
            CheckIDExists(id);
            // The action's own id is passed as idToExclude to the name check, whereas add passes
            // none.
            CheckAttributes(attributes, id);
        }

        /// <exception cref="NetCimBusinessException">'UnknownDeploymentActionID'</exception>
        /// <exception cref="NetCimBusinessException">'InvalidDeploymentActionID'</exception>
        /// <exception cref="NetCimBusinessException">'DeploymentActionIsAssignedToDeploymentSequence'</exception>
        public void ValidateDeleteDeploymentAction(int id)
        {
            CheckValidID(id);
            CheckIDExists(id);
            // This runs after CheckIDExists, so the sequence lookup happens only for an action the
            // reader reported as existing.
            AssertNoDeploymentSequenceIsAssigned(id);
        }


        #endregion

        #region private methods

        /// <exception cref="NetCimBusinessException">'InvalidDeploymentActionID'</exception>
        private static void CheckValidID(int id)
        {
            // For example, id -5 fails with InvalidDeploymentActionID and detail "-5", while id 1
            // passes.
            if (id <= 0)
            {
                throw new NetCimBusinessException("InvalidDeploymentActionID", id.ToString());
            }
        }

        /// <exception cref="NetCimBusinessException">'InvalidDeploymentActionAttributes'</exception>
        private static void CheckValidAttributes(DeploymentActionAttributes attributes)
        {
            // Any item returned by Validate rejects the attributes, and the individual problems
            // are not included in the exception.
            if (attributes.Validate().Any())
            {
                throw new NetCimBusinessException("InvalidDeploymentActionAttributes");
            }
        }

        /// <exception cref="NetCimBusinessException">'UnknownDeploymentActionID'</exception>
        private void CheckIDExists(int id)
        {
            // An id the reader does not report as existing throws UnknownDeploymentActionID with
            // the id as detail.
            if (!deploymentActionReader.DeploymentActionExists(id))
            {
                throw new NetCimBusinessException("UnknownDeploymentActionID", id.ToString());
            }
        }

        /// <exception cref="NetCimBusinessException">'DeploymentActionNameAlreadyExists'</exception>
        private void CheckAttributes(IDeploymentActionAttributes attributes, int? idToExclude = null)
        {
            // The conflicting name is the exception's detail, so the caller can report which name
            // was taken.
            if (deploymentActionReader.DeploymentActionNameExists(attributes.Name, idToExclude))
            {
                throw new NetCimBusinessException("DeploymentActionNameAlreadyExists", attributes.Name);
            }
        }


        /// <exception cref="NetCimBusinessException">'DeploymentActionIsAssignedToDeploymentSequence'</exception>
        private void AssertNoDeploymentSequenceIsAssigned(int id)
        {
            // Sequences are listed through a filter on this action's id, and any positive
            // NumItemsFiltered blocks deletion. The names of the listed items are joined with ",
            // ", so sequences named A and B give the detail "A, B".
            var filter = new DeploymentSequenceFilter
            {
                DeploymentActionID = id
            };
            var deploymentSequencesUsingDeploymentAction = deploymentSequenceReader.ListDeploymentSequences(filter);
            if (deploymentSequencesUsingDeploymentAction.NumItemsFiltered > 0)
            {
                throw new NetCimBusinessException("DeploymentActionIsAssignedToDeploymentSequence",
                    string.Join(", ",
                        deploymentSequencesUsingDeploymentAction.Items.Select(h => h.Name)));
            }
        }

        #endregion

        #region private fields

        private readonly IDeploymentActionReader deploymentActionReader;
        private readonly IDeploymentSequenceReader deploymentSequenceReader;

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
