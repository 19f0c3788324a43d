namespace Velvenor.NetCim6.DataAccess
{
    public class DriverCollectionDataAccessFactory
    {
        public static IDriverCollectionDataAccess CreateDriverCollectionDataAccess()
        {
            return new Velvenor.NetCim6.DataAccess.DriverCollectionDataAccess();
        }
    }
}
