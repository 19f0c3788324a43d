using Velvenor.NetCim6.Common.BootImageManagement;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Maps between stored boot images and business objects.
    /// </summary>
    internal static class BootImageBuilder
    {
        #region Public Methods

        /// <summary>
        /// Creates a boot image from an entity.
        /// </summary>
        /// <param name="entity">Boot image entity.</param>
        /// <returns>Boot image.</returns>
        public static BootImage CreateBootImage(Entities.BootImage entity)
        {
            BootImage bootImage = new BootImage()
            {
                Name = entity.Name,
                Description = entity.Description,
                ID = entity.ID,
                Package = PackageBuilder.CreatePackage(entity.Package),
                IsDefault = entity.IsDefault,
                CreationTime = entity.CreationTime,
                PackageDistributionState = entity.PackageDistributionState.GetPackageDistributionSummaryState()
            };

            return bootImage;
        }

        /// <summary>
        /// Creates a boot image entity.
        /// </summary>
        /// <param name="attributes">Boot image attributes.</param>
        /// <param name="packageID">Package identifier.</param>
        /// <param name="isDefault">Default flag.</param>
        /// <returns>Boot image entity.</returns>
        public static Entities.BootImage CreateBootImageEntity(IBootImageAttributes attributes, string packageID, bool isDefault)
        {
            Entities.BootImage bootImage = new Entities.BootImage()
            {
                Name = attributes.Name,
                Description = attributes.Description,
                PackageID = packageID,
                IsDefault = isDefault,
                CreationTime = System.DateTime.UtcNow
            };

            return bootImage;
        }
        #endregion
    }
}
