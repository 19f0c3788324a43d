/*
 * Turns a stored driver collection into a DriverCollection, building its package with
 * PackageBuilder and mapping the stored distribution state to a summary state.
 */
using Velvenor.NetCim6.Common.DriverCollectionManagement;

namespace Velvenor.NetCim6.DataAccess
{
    internal static class DriverCollectionBuilder
    {
        #region Public Methods

        /// <summary>
        /// Creates a driver collection.
        /// </summary>
        /// <param name="entity">DriverCollection entity.</param>
        /// <returns>DriverCollection.</returns>
        public static DriverCollection CreateDriverCollection(Entities.DriverCollection entity)
        {
            // The OS version and architecture values are cast directly to their enum types, so an
            // out-of-range stored number becomes an unnamed enum value. HardwareTypeName reads
            // entity.HardwareType.Name, so a null HardwareType throws. A null
            // PackageDistributionState maps to None.
            DriverCollection driverCollection = new DriverCollection()
            {
                HardwareTypeID = entity.HardwareTypeID,
                OSVersion = (Common.OSVersion)entity.OSVersion,
                OSArchitecture = (Common.OSArchitecture)entity.OSArchitecture,
                ID = entity.ID,
                Name = entity.Name,
                Package = PackageBuilder.CreatePackage(entity.Package),
                CreationTime = entity.CreationTime,
                HardwareTypeName = entity.HardwareType.Name,
                PackageDistributionState = entity.PackageDistributionState.GetPackageDistributionSummaryState()
            };

            return driverCollection;
        }
        #endregion
    }
}
