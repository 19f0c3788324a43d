using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.BootImageManagement;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core
{
    /// <summary>
    /// Provides functionality of validation of data to client.
    /// </summary>
    internal class BootImageValidation : IBootImageValidation
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IBootImageReader bootImageReader;

        /// <summary>
        /// Initializes a new instance of the <see cref="BootImageValidation"/> class.
        /// </summary>
        /// <param name="bootImageReader">An <see cref="IBootImageReader"/> instance.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="bootImageReader"/> is a null reference.
        /// </exception>
        public BootImageValidation(IBootImageReader bootImageReader)
        {
            if (bootImageReader == null)
            {
                throw new ArgumentNullException("bootImageReader");
            }

            this.bootImageReader = bootImageReader;
        }

        /// <summary>
        /// Checks if the specified ID for getting a boot image is valid.
        /// </summary>
        /// <param name="id">The ID of the boot image.</param>
        /// <exception cref="NetCimBusinessException">
        /// <paramref name="id" /> is negative or
        /// there is no boot image with this ID.
        /// </exception>
        /// <exception cref="NetCimDataAccessException">
        /// An error occurred accessing the datasource.
        /// </exception>
        public void ValidateGetBootImage(int id)
        {
            // Single IDs are wrapped in a list to reuse the same checks as bulk deletion.
            List<int> ids = new List<int>() { id };
            CheckValidIDs(ids);
            CheckIDsExist(ids);
        }

        /// <summary>
        /// Checks if the attributes are valid to create a new boot image.
        /// </summary>
        /// <param name="attributes">The new attributes.</param>
        /// <exception cref="NetCimBusinessException">
        /// <para>the <paramref name="attributes"/> are not valid or</para>
        /// <para>there is a boot image using the same name.</para>
        /// </exception>
        /// <exception cref="NetCimDataAccessException">
        /// An error occurred accessing the datasource.
        /// </exception>
        public void ValidateAddBootImage(BootImageAttributes attributes)
        {
            CheckValidAttributes(attributes);
            CheckAttributes(attributes);
        }

        /// <summary>
        /// Checks if the specified ID for setting a boot image as default is valid.
        /// </summary>
        /// <param name="id">The ID of the boot image.</param>
        /// <exception cref="NetCimBusinessException">
        /// <paramref name="id" /> is negative or
        /// there is no boot image with this ID.
        /// </exception>
        /// <exception cref="NetCimDataAccessException">
        /// An error occurred accessing the datasource.
        /// </exception>
        public void ValidateSetBootImageAsDefault(int id)
        {
            List<int> ids = new List<int>() { id };
            CheckValidIDs(ids);
            CheckIDsExist(ids);
        }

        /// <summary>
        /// Checks if the specified ID and new attributes are valid to update an existing boot image.
        /// </summary>
        /// <param name="id">The ID of the boot image to update.</param>
        /// <param name="attributes">The new attributes.</param>
        /// <exception cref="NetCimBusinessException">
        /// <para>The <paramref name="id" /> is negative or</para>
        /// <para>there is no boot image with this ID or</para>
        /// <para>the <paramref name="attributes"/> are not valid or</para>
        /// <para>there is another boot image using the same name.</para>
        /// </exception>
        /// <exception cref="NetCimDataAccessException">
        /// An error occurred accessing the datasource.
        /// </exception>
        public void ValidateUpdateBootImage(int id, BootImageAttributes attributes)
        {
            List<int> ids = new List<int>() { id };
            CheckValidIDs(ids);
            // Format checks run before the existence and name checks that query the reader, so
            // invalid input fails without a data source call.
            CheckValidAttributes(attributes);
            CheckIDsExist(ids);
            CheckAttributes(attributes, id);
        }

        /// <summary>
        /// Checks if the specified IDs are valid to delete an existing boot image.
        /// </summary>
        /// <param name="ids">The IDs of the boot images to delete.</param>
        /// <exception cref="NetCimBusinessException">
        /// <para>One or more of the ID does not exist or</para>
        /// <para>there is no ID to delete.</para>
        /// </exception>
        /// <exception cref="NetCimDataAccessException">
        /// An error occurred accessing the datasource.
        /// </exception>
        public void ValidateDeleteBootImage(IEnumerable<int> ids)
        {
            // An empty ID list passes CheckValidIDs and relies on the reader's BootImagesExist
            // result.
            CheckValidIDs(ids);
            CheckIDsExist(ids);
        }

        #region Various helpers

        private static void CheckValidIDs(IEnumerable<int> ids)
        {
            // Zero is accepted; only negative IDs are rejected, and all of them are listed comma
            // separated in the error, for example "-1,-5".
            IEnumerable<int> wrongIDs = ids.Where(x => x < 0);
            if (wrongIDs.Any())
            {
                throw new NetCimBusinessException("InvalidBootImageID", string.Join(",", wrongIDs));
            }
        }

        private static void CheckValidAttributes(BootImageAttributes attributes)
        {
            // Any validation result at all rejects the attributes; the individual messages are not
            // passed on.
            if (attributes.Validate().Any())
            {
                throw new NetCimBusinessException("InvalidBootImageAttributes");
            }
        }

        private void CheckIDsExist(IEnumerable<int> ids)
        {
            ICollection<int> notExistingIDs;
            // The reader fills notExistingIDs, which is joined into the error so the caller sees
            // every unknown ID at once.
            if (!this.bootImageReader.BootImagesExist(ids, out notExistingIDs))
            {
                throw new NetCimBusinessException("UnknownBootImageID", string.Join(",", notExistingIDs));
            }
        }

        /// <summary>
        /// idToExclude lets an update keep its current name; for an add it is null so any existing
        /// name conflicts.
        /// </summary>
        private void CheckAttributes(IBootImageAttributes attributes, int? idToExclude = null)
        {
            if (this.bootImageReader.BootImageNameExists(attributes.Name, idToExclude))
            {
                throw new NetCimBusinessException("BootImageNameAlreadyExists", attributes.Name);
            }
        }

        #endregion
    }
}
