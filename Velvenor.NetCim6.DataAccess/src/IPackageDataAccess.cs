/*
 * Joins the package read and write contracts into one interface.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public interface IPackageDataAccess : IPackageReader, IPackageWriter
    {
    }
}
