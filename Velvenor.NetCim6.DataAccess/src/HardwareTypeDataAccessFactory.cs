namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>Factory for creating an instance of <see cref="IHardwareTypeDataAccess"/>.</summary>
    public class HardwareTypeDataAccessFactory
    {
        /// <summary>
        /// Creates an instance of <see cref="IHardwareTypeDataAccess"/>.
        /// </summary>
        /// <param name="permissionReader">This instance of <see cref="IRuntimePermissionReader"/> is used to consider permissions in queries.</param>
        /// <returns>An instance of <see cref="IHardwareTypeDataAccess"/>.</returns>
        public static IHardwareTypeDataAccess CreateHardwareTypeDataAccess(IRuntimePermissionReader permissionReader)
        {
            return new HardwareTypeDataAccess(permissionReader);
        }
    }
}
