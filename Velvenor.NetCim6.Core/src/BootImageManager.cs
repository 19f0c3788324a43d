using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.BootImageManagement;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core
{
    /// <summary>
    /// Central implementation for managing boot images.
    /// </summary>
    internal class BootImageManager : IBootImageManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IBootImageValidation validation;
        private readonly IBootImageDataAccess dataAccess;
        private readonly IInternalPackageManager packageManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="BootImageManager"/> class.
        /// </summary>
        /// <param name="validation">An <see cref="IBootImageValidation"/> instance.</param>
        /// <param name="dataAccess">An <see cref="IBootImageDataAccess"/> instance.</param>
        /// <param name="packageManager">An <see cref="IInternalPackageManager"/> instance.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="validation"/>, <paramref name="dataAccess"/> or <paramref name="packageManager"/> is a null reference.
        /// </exception>
        public BootImageManager(IBootImageValidation validation, IBootImageDataAccess dataAccess, IInternalPackageManager packageManager)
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

        /// <summary>
        /// Gets a list of all boot images which are available and accessible.
        /// </summary>
        /// <param name="filter">A collection of criterias to filter the result, if a null reference, than no filter is being used.</param>
        /// <param name="orderDefinitions">The sorting criteria.</param>
        /// <param name="skip">The number of boot images to skip before retrieving the data.</param>
        /// <param name="take">The maximum number of boot images to retrieve.</param>
        /// <returns>
        /// A <see cref="ListResult{IBootImage}"/> instance containing a list of <see cref="IBootImage"/> instances and the total number of available boot images.
        /// </returns>
        /// <exception cref="NetCimException">
        /// An unexpected error occurred during execution. Consult the log for further information.
        /// </exception>
        public ListResult<BootImage> ListBootImages(BootImageFilter filter = null, IEnumerable<OrderDefinition<BootImagePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            try
            {
                // Data access errors pass through unwrapped; any other exception is wrapped so
                // callers only see NetCimException types.
                return this.dataAccess.ListBootImages(filter, orderDefinitions, skip, take);
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <summary>
        /// Gets the default boot image.
        /// </summary>
        /// <returns>
        /// The default <see cref="BootImage"/>.
        /// </returns>
        /// <remarks>
        /// Returns a <c>null</c> reference, if there is not default boot image.
        /// </remarks>
        /// <exception cref="NetCimException">
        /// An unexpected error occurred during execution. Consult the log for further information.
        /// </exception>
        public BootImage GetDefaultBootImage()
        {
            try
            {
                return this.dataAccess.GetDefaultBootImage();
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <summary>
        /// Gets a specific boot image.
        /// </summary>
        /// <param name="id">The ID of the boot image to retrieve.</param>
        /// <returns>
        /// A <see cref="BootImage"/> instance.
        /// </returns>
        /// <exception cref="NetCimException">
        /// An unexpected error occurred during execution. Consult the log for further information.
        /// </exception>
        public BootImage GetBootImage(int id)
        {
            try
            {
                // Validation runs first, so a negative or unknown ID raises a business exception
                // before any read.
                this.validation.ValidateGetBootImage(id);
                return this.dataAccess.GetBootImage(id);
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <summary>
        /// Adds a new boot image.
        /// </summary>
        /// <param name="attributes">The attribute values of the new boot image.</param>
        /// <param name="isDefault">A value indicating whether the boot image is the default boot image.</param>
        /// <param name="packageID">The ID of the package belonging to the boot image, or a <c>null</c> reference if the package does not exist yet.</param>
        /// <returns>
        /// The ID of the newly created boot image.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="attributes"/> is a null reference.
        /// </exception>
        /// <exception cref="NetCimException">
        /// An unexpected error occurred during execution. Consult the log for further information.
        /// </exception>
        public int AddBootImage(BootImageAttributes attributes, bool isDefault = false, string packageID = null)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            try
            {
                this.validation.ValidateAddBootImage(attributes);

                // A supplied package ID must refer to a new package; only when none is given is a
                // package created here.
                if (!string.IsNullOrEmpty(packageID))
                {
                    // check the package
                    // and raise an error if it's not new
                    if (!this.packageManager.IsPackageNew(packageID))
                    {
                        // The boot image is not stored when the given package is not new.
                        throw new NetCimBusinessException("PackageNotExistingOrNotNew");
                    }
                }
                else
                {
                    // create a new package
                    packageID = this.packageManager.CreatePackage();
                }

                // The default flag is passed on to data access, which handles any previous
                // default.
                return this.dataAccess.AddBootImage(attributes, packageID, isDefault);
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <summary>
        /// Sets a boot image as default boot image, and removes the default state from the previously default type.
        /// </summary>
        /// <param name="id">The ID of the new default boot image.</param>
        /// <returns>
        /// A value indicating whether the operation succeeded. This is currently always <c>true</c>.
        /// </returns>
        /// <exception cref="NetCimException">
        /// An unexpected error occurred during execution. Consult the log for further information.
        /// </exception>
        public bool SetBootImageAsDefault(int id)
        {
            try
            {
                this.validation.ValidateSetBootImageAsDefault(id);
                // The returned value comes straight from data access.
                return this.dataAccess.SetBootImageAsDefault(id);
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <summary>
        /// Updates the details of a boot image.
        /// </summary>
        /// <param name="id">The ID of the boot image.</param>
        /// <param name="attributes">The new attributes of the boot image.</param>
        /// <param name="isDefault">A value indicating whether the boot image is the default boot image.</param>
        /// <returns>
        /// A value indicating whether the operation was successful.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="attributes"/> is a null reference.
        /// </exception>
        /// <exception cref="NetCimException">
        /// An unexpected error occurred during execution. Consult the log for further information.
        /// </exception>
        public bool UpdateBootImage(int id, BootImageAttributes attributes, bool isDefault = false)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            try
            {
                // Validation checks the ID before the attributes' content, and the name check
                // excludes this ID so an image can keep its own name.
                this.validation.ValidateUpdateBootImage(id, attributes);
                return this.dataAccess.UpdateBootImage(id, attributes, isDefault);
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <summary>
        /// Deletes boot images based on their IDs.
        /// </summary>
        /// <param name="ids">An array of IDs to delete.</param>
        /// <exception cref="NetCimBusinessException">
        /// <para>One or more of the ID does not exist or</para>
        /// <para>there is no ID to delete.</para>
        /// </exception>
        /// <exception cref="NetCimException">
        /// An unexpected error occurred during execution. Consult the log for further information.
        /// </exception>
        public void DeleteBootImages(params int[] ids)
        {
            try
            {
                // Every ID must be non-negative and existing before anything is deleted.
                this.validation.ValidateDeleteBootImage(ids);
                List<string> packageIDs;
                // Data access reports which packages belonged to the deleted boot images so they
                // can be removed afterwards.
                this.dataAccess.DeleteBootImages(ids, out packageIDs);
                try
                {
                    // Package removal runs only after the boot images are gone; any failure here
                    // is swallowed, so packages may remain while the call still succeeds.
                    this.packageManager.DeletePackages(packageIDs);
                }
                catch (Exception)
                {
                    // a failed package deletion does not fail the boot image deletion
                }
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }
    }
}
