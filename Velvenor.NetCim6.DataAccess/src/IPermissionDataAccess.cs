/*
 * Joins the permission read, write and runtime permission read contracts.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public interface IPermissionDataAccess : IPermissionReader, IPermissionWriter, IRuntimePermissionReader
    {
    }
}
