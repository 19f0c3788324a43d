/*
 * Creates the broadcast address data access object, passing the permission reader straight to its
 * constructor.
 */
namespace Velvenor.NetCim6.DataAccess
{
	public class HostGroupBroadcastAddressDataAccessFactory
	{
		public static IHostGroupBroadcastAddressDataAccess CreateHostGroupBroadcastAddressDataAccess(IRuntimePermissionReader permissionReader)
		{
			return new HostGroupBroadcastAddressDataAccess(permissionReader);
		}
	}
}
