/*
 * Read-only pair of name and description for a hardware type.
 */
using System.ServiceModel;

namespace Velvenor.NetCim6.Common.HardwareTypeManagement
{
    public interface IHardwareTypeAttributes
    {
        string Name { get; }
        string Description { get; }
    }
}
