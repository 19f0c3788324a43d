using Velvenor.NetCim6.Common;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Factory for creating the <see cref="IHostGroupDataAccess"/>.
    /// </summary>
    public class HostGroupDataAccessFactory
    {
        /// <summary>
        /// Creates the <see cref="IHostGroupDataAccess"/>.
        /// </summary>
        /// <param name="permissionReader">The runtime permission reader. Should be set to null if this control should not be restricted.</param>
        /// <exception cref="NetCimDataAccessException">Thrown if an error occurs.</exception>
        public static IHostGroupDataAccess CreateHostGroupDataAccess(IRuntimePermissionReader permissionReader)
        {
            // The reader is passed through unchanged; this method does not check it for null.
            return new HostGroupDataAccess(permissionReader);
        }
    }
}
