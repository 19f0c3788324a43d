/*
 * Joins the system action read and write contracts into one interface.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public interface ISystemActionDataAccess : ISystemActionReader, ISystemActionWriter
    {
    }
}
