/*
 * Read-only pair of name and description that a boot image carries.
 */
using System.ServiceModel;

namespace Velvenor.NetCim6.Common.BootImageManagement
{
    public interface IBootImageAttributes
    {
        string Name { get; }
        string Description { get; }
    }
}
