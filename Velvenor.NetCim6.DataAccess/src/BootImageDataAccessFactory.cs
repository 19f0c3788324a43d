/*
 * Hands out a new internal BootImageDataAccess, as IBootImageDataAccess, on each call.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public class BootImageDataAccessFactory
    {
        public static IBootImageDataAccess CreateBootImageDataAccess()
        {
            return new BootImageDataAccess();
        }
    }
}
