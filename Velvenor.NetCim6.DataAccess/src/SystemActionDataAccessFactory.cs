/*
 * Hands out a new SystemActionDataAccess on each call, exposed only through
 * ISystemActionDataAccess.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public class SystemActionDataAccessFactory
    {
        public static ISystemActionDataAccess CreateSystemActionDataAccess()
        {
            return new SystemActionDataAccess();
        }
    }
}
