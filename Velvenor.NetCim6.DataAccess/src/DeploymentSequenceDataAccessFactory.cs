namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>Factory for creating an instance of <see cref="IDeploymentSequenceDataAccess"/>.</summary>
    public class DeploymentSequenceDataAccessFactory
    {
        /// <summary>
        /// Creates an instance of <see cref="IDeploymentSequenceDataAccess"/>.
        /// </summary>
        /// <param name="permissionReader">This instance of <see cref="IRuntimePermissionReader"/> is used to consider permissions in queries.</param>
        /// <returns>An instance of <see cref="IDeploymentSequenceDataAccess"/>.</returns>
        public static IDeploymentSequenceDataAccess CreateDeploymentSequenceDataAccess(IRuntimePermissionReader permissionReader)
        {
            return new DeploymentSequenceDataAccess(permissionReader);
        }
    }
}
