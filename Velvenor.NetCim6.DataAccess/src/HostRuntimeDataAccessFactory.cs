/*
 * Hands out a new host runtime reader behind its public interface.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public class HostRuntimeDataAccessFactory
    {
        public static IHostRuntimeReader CreateHostRuntimeDataAccess()
        {
            return new HostRuntimeDataAccess();
        }
    }
}
