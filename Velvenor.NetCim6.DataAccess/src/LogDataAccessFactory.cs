/*
 * Hands out ILogDataAccess, creating a new LogDataAccess on each call.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public class LogDataAccessFactory
    {
        public static ILogDataAccess CreateLogDataAccess()
        {
            return new LogDataAccess();
        }
    }
}
