using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.ContentServerManagement;
using Velvenor.NetCim6.Common.HostGroupManagement;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core
{
    /// <summary>
    /// Provides validation methods for ContentServer parameters.
    /// </summary>
    internal class ContentServerValidation : IContentServerValidation
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IContentServerReader contentServerReader;
        private readonly IHostGroupReader hostGroupReader;
        private readonly ILicenseLimitValidation licenseLimitValidation;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContentServerValidation" /> class.
        /// </summary>
        /// <param name="contentServerReader">The ContentServer reader.</param>
        /// <param name="hostGroupReader">The host group reader.</param>
        /// <param name="licenseLimitValidation">The license limit validation.</param>
        /// <exception cref="ArgumentNullException">
        /// contentServerReader
        /// or
        /// hostGroupReader
        /// or
        /// licenseLimitValidation
        /// </exception>
        public ContentServerValidation(IContentServerReader contentServerReader, IHostGroupReader hostGroupReader, ILicenseLimitValidation licenseLimitValidation)
        {
            if (contentServerReader == null)
            {
                throw new ArgumentNullException("contentServerReader");
            }
            if (hostGroupReader == null)
            {
                throw new ArgumentNullException("hostGroupReader");
            }
            if (licenseLimitValidation == null)
            {
                throw new ArgumentNullException("licenseLimitValidation");
            }

            this.contentServerReader = contentServerReader;
            this.hostGroupReader = hostGroupReader;
            this.licenseLimitValidation = licenseLimitValidation;
        }

        /// <summary>
        /// Validates the get ContentServer parameters.
        /// </summary>
        /// <param name="id">The unique identifier of the ContentServer.</param>
        /// <exception cref="NetCimBusinessException">Thrown when validation fails.</exception>
        public void ValidateGetContentServer(int id)
        {
            // The format check comes before the existence check, so a value of zero or less never
            // costs a lookup.
            CheckValidID(id);
            CheckIDExists(id);
        }

        /// <summary>
        /// Validates the add ContentServer parameters.
        /// </summary>
        /// <param name="attributes">The ContentServer attributes.</param>
        /// <exception cref="NetCimBusinessException">Thrown when validation fails.</exception>
        public void ValidateAddContentServer(ContentServerAttributes attributes)
        {
            // A count of 1 asks whether one more content server fits within the license, and this
            // is checked before the attributes.
            licenseLimitValidation.AssertAddingContentServersIsAllowed(1);
            // Attribute rules are checked before the name lookup, so the reader is not asked about
            // a name that already breaks those rules.
            CheckValidAttributes(attributes);
            // No id is excluded when adding, so any existing server with the same InternalName
            // causes a rejection.
            CheckAttributes(attributes);
        }

        /// <summary>
        /// Validates the update ContentServer parameters.
        /// </summary>
        /// <param name="attributes">The ContentServer attributes.</param>
        /// <exception cref="NetCimBusinessException">Thrown when validation fails.</exception>
        public void ValidateUpdateContentServer(int id, ContentServerAttributes attributes)
        {
            CheckValidID(id);
            CheckIDExists(id);
            CheckValidAttributes(attributes);
            // The server's own id is excluded, so saving a server with its current InternalName
            // unchanged is accepted.
            CheckAttributes(attributes, id);
        }

        /// <summary>
        /// Validates the delete ContentServer parameters.
        /// </summary>
        /// <param name="id">The unique identifier of the ContentServer.</param>
        /// <exception cref="NetCimBusinessException">Thrown when validation fails.</exception>
        public void ValidateDeleteContentServer(int id)
        {
            CheckValidID(id);
            CheckIDExists(id);
            // Deleting is refused while any host group still refers to this server.
            AssertNoHostGroupIsAssigned(id);
        }

        /// <summary>
        /// Checks the valid ID.
        /// </summary>
        /// <param name="id">The identifier.</param>
        private static void CheckValidID(int id)
        {
            // Ids are expected to be positive, so zero and negative values are rejected without a
            // lookup.
            if (id <= 0)
            {
                throw new NetCimBusinessException("InvalidContentServerID", id.ToString());
            }
        }

        /// <summary>
        /// Checks the valid attributes.
        /// </summary>
        /// <param name="attributes">The ContentServer attributes.</param>
        private static void CheckValidAttributes(ContentServerAttributes attributes)
        {
            // Any single validation result counts as a failure, and the individual messages are
            // not passed on in the exception.
            if (attributes.Validate().Any())
            {
                throw new NetCimBusinessException("InvalidContentServerAttributes");
            }
        }

        /// <summary>
        /// Checks the ContentServer attributes.
        /// </summary>
        /// <param name="attributes">The ContentServer attributes.</param>
        /// <param name="idToExclude">The ContentServer ID to exclude from validation. Should be used if attributes are being updated.</param>
        private void CheckAttributes(IContentServerAttributes attributes, int? idToExclude = null)
        {
            if (contentServerReader.CheckContentServerInternalNameExists(attributes.InternalName, idToExclude))
            {
                throw new NetCimBusinessException("ContentServerInternalNameAlreadyExists", attributes.InternalName);
            }
        }

        /// <summary>
        /// Checks if the an ID exists.
        /// </summary>
        /// <param name="id">The identifier.</param>
        private void CheckIDExists(int id)
        {
            ICollection<int> unknownIDs;
            // The single id is wrapped in a list because the reader only checks collections;
            // unknownIDs is not used, since the id being checked is the only candidate.
            if (!contentServerReader.CheckContentServerIDsExist(new List<int> { id }, out unknownIDs))
            {
                throw new NetCimBusinessException("UnknownContentServerID", id.ToString());
            }
        }

        private void AssertNoHostGroupIsAssigned(int id)
        {
            HostGroupFilter filter = new HostGroupFilter { ContentServerID = id };
            // The count is NumItemsFiltered, which covers all matches, while the error text lists
            // only the names of the first 1000 returned.
            var assignedHostGroups = hostGroupReader.ListHostGroups(filter, null, 0, 1000);
            if (assignedHostGroups.NumItemsFiltered > 0)
                throw new NetCimBusinessException("ContentServerIsAssignedToHostGroup", string.Join(", ", assignedHostGroups.Items.Select(h => h.Name)));
        }
    }
}
