using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostGroupManagement;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core
{
    /// <summary>
    /// Provides validation methods for host group parameters.
    /// </summary>
    internal class HostGroupValidation : IHostGroupValidation
    {
        /// <summary>
        /// Logger is keyed by this class's type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IHostGroupReader hostGroupReader;
        private readonly IDeploymentSequenceReader deploymentSequenceReader;
        private readonly IContentServerReader contentServerReader;
        private readonly IHostReader hostReader;

        /// <summary>
        /// Initializes a new instance of the <see cref="HostGroupValidation" /> class.
        /// </summary>
        /// <param name="hostGroupReader">The HostGroup reader.</param>
        /// <param name="deploymentSequenceReader">The deployment sequence reader.</param>
        /// <param name="contentServerReader">The content server reader.</param>
        /// <param name="hostReader">The host reader.</param>
        /// <exception cref="System.ArgumentNullException">
        /// hostGroupReader
        /// or
        /// deploymentSequenceReader
        /// or
        /// contentServerReader
        /// or
        /// hostReader
        /// </exception>
        public HostGroupValidation(IHostGroupReader hostGroupReader, IDeploymentSequenceReader deploymentSequenceReader, IContentServerReader contentServerReader, IHostReader hostReader)
        {
            if (hostGroupReader == null)
            {
                throw new ArgumentNullException("hostGroupReader");
            }
            if (deploymentSequenceReader == null)
            {
                throw new ArgumentNullException("deploymentSequenceReader");
            }
            if (contentServerReader == null)
            {
                throw new ArgumentNullException("contentServerReader");
            }
            if (hostReader == null)
            {
                throw new ArgumentNullException("hostReader");
            }

            this.hostGroupReader = hostGroupReader;
            this.deploymentSequenceReader = deploymentSequenceReader;
            this.contentServerReader = contentServerReader;
            this.hostReader = hostReader;
        }

        /// <summary>
        /// Validates the get host group parameters.
        /// </summary>
        /// <param name="id">The unique identifier of the host group.</param>
        /// <exception cref="NetCimBusinessException">Thrown when validation fails.</exception>
        public void ValidateGetHostGroup(int id)
        {
            // Rejecting a non-positive id before the existence check avoids a lookup for it.
            CheckValidID(id);
            CheckIDExists(id);
        }

        /// <summary>
        /// Validates the add host group parameters.
        /// </summary>
        /// <param name="attributes">The host group attributes.</param>
        /// <exception cref="NetCimBusinessException">Thrown when validation fails.</exception>
        public void ValidateAddHostGroup(HostGroupAttributes attributes)
        {
            CheckValidAttributes(attributes);
            CheckAttributes(attributes);
        }

        /// <summary>
        /// Validates the update host group parameters.
        /// </summary>
        /// <param name="id">The unique identifier of the host group.</param>
        /// <param name="attributes">The host group attributes.</param>
        /// <exception cref="NetCimBusinessException">Thrown when validation fails.</exception>
        public void ValidateUpdateHostGroup(int id, HostGroupAttributes attributes)
        {
            // Attribute rules are checked before existence here, which is the reverse of the
            // content server update order, so an unknown id with bad attributes is reported as
            // invalid attributes.
            CheckValidID(id);
            CheckValidAttributes(attributes);
            CheckIDExists(id);
            // The group's own id is excluded, so keeping the group's current name on update is
            // allowed.
            CheckAttributes(attributes, id);
        }

        /// <summary>
        /// Validates the delete host group parameters.
        /// </summary>
        /// <param name="id">The unique identifier of the host group.</param>
        /// <exception cref="NetCimBusinessException">Thrown when validation fails.</exception>
        public void ValidateDeleteHostGroup(int id)
        {
            CheckValidID(id);
            CheckIDExists(id);
            // Deleting is refused while hosts remain in the group; content servers and deployment
            // sequences assigned to it do not block the delete.
            AssertHostGroupNotContainsHosts(id);
        }

        /// <summary>
        /// Checks the valid ID.
        /// </summary>
        /// <param name="id">The identifier.</param>
        private static void CheckValidID(int id)
        {
            if (id <= 0)
            {
                throw new NetCimBusinessException("InvalidHostGroupID", id.ToString());
            }
        }

        /// <summary>
        /// Checks the valid attributes.
        /// </summary>
        /// <param name="attributes">The host group attributes.</param>
        private static void CheckValidAttributes(HostGroupAttributes attributes)
        {
            // Any single validation result fails the check, and the messages are not passed on in
            // the exception.
            if (attributes.Validate().Any())
            {
                throw new NetCimBusinessException("InvalidHostGroupAttributes");
            }
        }

        /// <summary>
        /// Checks if the an ID exists.
        /// </summary>
        /// <param name="id">The identifier.</param>
        private void CheckIDExists(int id)
        {
            if (!hostGroupReader.HostGroupExists(id))
            {
                throw new NetCimBusinessException("UnknownHostGroupID", id.ToString());
            }
        }

        /// <summary>
        /// Asserts the host group not contains hosts.
        /// </summary>
        /// <param name="id">The identifier.</param>
        private void AssertHostGroupNotContainsHosts(int id)
        {
            HostFilter filter = new HostFilter { HostGroupIDs = new List<int> { id } };
            // Take is 0 because only NetItemsFiltered is needed, not the hosts themselves.
            if (this.hostReader.ListHosts(filter, null, 0, 0).NumItemsFiltered > 0)
            {
                throw new NetCimBusinessException("HostGroupContainsHosts", id.ToString());
            }
        }

        /// <summary>
        /// Checks the host group attributes.
        /// </summary>
        /// <param name="attributes">The host group attributes.</param>
        /// <param name="hostGroupIDExclude">The ID to exclude from validation. Should be used if attributes are being updated.</param>
        private void CheckAttributes(IHostGroupAttributes attributes, int? hostGroupIDExclude = null)
        {
            // Name uniqueness is checked first, so a duplicate name is reported even when ids
            // referenced by the attributes are also unknown.
            if (hostGroupReader.HostGroupNameExists(attributes.Name, hostGroupIDExclude))
            {
                throw new NetCimBusinessException("HostGroupNameAlreadyExists", attributes.Name);
            }

            // HostGroup attributes also specify ContentServerIDs and DeploymentSequenceAssignments.
            // The validation of attributes should therefore also check if the given 
            // ContentServerIDs and DeploymentSequenceIDs exist.
            ICollection<int> unknownIDs;
            // Every unknown id is listed, comma-separated, in the error, for example "7,9" when
            // both 7 and 9 are missing.
            if (!contentServerReader.CheckContentServerIDsExist(attributes.ContentServerIDs, out unknownIDs))
            {
                throw new NetCimBusinessException("UnknownContentServerID", String.Join(",", unknownIDs));
            }
            // Only the sequence ids are taken from the assignments, and the same unknownIDs
            // variable is reused for this second check.
            if (!deploymentSequenceReader.DeploymentSequencesExist(attributes.DeploymentSequenceAssignments.Select(x => x.DeploymentSequenceID), out unknownIDs))
            {
                throw new NetCimBusinessException("UnknownDeploymentSequenceID", String.Join(",", unknownIDs));
            }
        }
    }
}
