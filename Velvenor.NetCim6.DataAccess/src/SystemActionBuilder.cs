/*
 * Converts between stored system action entities and SystemAction objects. One method builds the
 * object for readers, and the other builds a new entity for AddSystemAction from caller attributes
 * and a package ID.
 */
using Velvenor.NetCim6.Common.SystemActionManagement;

namespace Velvenor.NetCim6.DataAccess
{
    internal static class SystemActionBuilder
    {
        #region Public Methods

        /// <summary>
        /// Creates a system actions from an entity.
        /// </summary>
        /// <param name="entity">System action entity.</param>
        /// <returns>System action.</returns>
        public static SystemAction CreateSystemAction(Entities.SystemAction entity)
        {
            // The package is built through PackageBuilder, and a null stored distribution state
            // becomes PackageDistributionSummaryState.None through
            // GetPackageDistributionSummaryState.
            SystemAction systemAction = new SystemAction()
            {
                Name = entity.Name,
                Description = entity.Description,
                RebootAfterExecution = entity.RebootAfterExecution,
                PowerShellCodeBlock = entity.PowerShellCodeBlock,
                ID = entity.ID,
                Package = PackageBuilder.CreatePackage(entity.Package),
                CreationTime = entity.CreationTime,
                PackageDistributionState = entity.PackageDistributionState.GetPackageDistributionSummaryState()
            };

            return systemAction;
        }

        /// <summary>
        /// Creates a system action entity.
        /// </summary>
        /// <param name="attributes">System action attributes.</param>
        /// <param name="packageID">Package identifier.</param>
        /// <returns>System action entity.</returns>
        public static Entities.SystemAction CreateSystemActionEntity(ISystemActionAttributes attributes, string packageID)
        {
            // Blank or whitespace-only Description and PowerShellCodeBlock values are stored as
            // null; for example, "  " becomes null. CreationTime is taken in UTC at build time. ID
            // is left unset, and AddSystemAction reads it only after SaveChanges.
            // UpdateSystemAction copies attribute values without this conversion.
            Entities.SystemAction systemAction = new Entities.SystemAction()
            {
                Name = attributes.Name,
                Description = string.IsNullOrWhiteSpace(attributes.Description) ? null : attributes.Description,
                RebootAfterExecution = attributes.RebootAfterExecution,
                PowerShellCodeBlock = string.IsNullOrWhiteSpace(attributes.PowerShellCodeBlock) ? null : attributes.PowerShellCodeBlock,
                PackageID = packageID,
                CreationTime = System.DateTime.UtcNow
            };

            return systemAction;
        }
        #endregion
    }
}
