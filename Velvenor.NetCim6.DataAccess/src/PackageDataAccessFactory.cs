/*
 * Hands out a new PackageDataAccess on each call, exposed only through IPackageDataAccess because
 * the class itself is internal.
 */
using Velvenor.NetCim6.Common;

namespace Velvenor.NetCim6.DataAccess
{
    public class PackageDataAccessFactory
    {
        #region public members
        public static IPackageDataAccess CreatePackageDataAccess()
        {
            return new PackageDataAccess();
        }
        #endregion
    }
}
