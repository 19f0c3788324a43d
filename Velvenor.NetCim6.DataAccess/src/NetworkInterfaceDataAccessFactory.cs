namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Gives code outside the assembly access to the internal class through its interface.
    /// </summary>
    public class NetworkInterfaceDataAccessFactory
    {
        public static INetworkInterfaceDataAccess CreateNetworkInterfaceDataAccess(IRuntimePermissionReader permissionReader)
        {
            return new NetworkInterfaceDataAccess(permissionReader);
        }
    }
}
