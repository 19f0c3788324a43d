/*
 * Returns a new ConfigDataAccess behind IConfigDataAccess on each call.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public class ConfigDataAccessFactory
    {
        public static IConfigDataAccess CreateConfigDataAccess()
        {
            return new ConfigDataAccess();
        }
    }
}
