/*
 * Returns a new virtual OS data access object on each call.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public class VirtualOSDataAccessFactory
    {
        public static IVirtualOSDataAccess CreateVirtualOSDataAccess()
        {
            return new VirtualOSDataAccess();
        }
    }
}
