/*
 * Joins the hardware type read and write contracts into one interface.
 */
namespace Velvenor.NetCim6.DataAccess
{
    public interface IHardwareTypeDataAccess : IHardwareTypeReader, IHardwareTypeWriter
    {
    }
}
