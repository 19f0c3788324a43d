using Velvenor.NetCim6.Common;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Factory for creating the <see cref="IHostJobDataAccess"/>.
    /// </summary>
    public class HostJobDataAccessFactory
    {
        /// <summary>
        /// Creates the <see cref="IHostJobDataAccess"/>.
        /// </summary>
        /// <param name="permissionReader">The runtime permission reader. Should be set to null if this control should not be restricted.</param>
        /// <exception cref="NetCimDataAccessException">Thrown if an error occurs.</exception>
        public static IHostJobDataAccess CreateHostJobDataAccess(IRuntimePermissionReader permissionReader)
        {
            // The reader is not checked for null here; methods that call GetAccessibleHostJobs on
            // it need an instance.
            return new HostJobDataAccess(permissionReader);
        }
    }
}
