using Velvenor.NetCim6.Common.ConfigManagement;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Write contract for config entries; entries are only updated.
    /// </summary>
    public interface IConfigWriter
    {
        bool UpdateConfigEntry(int id, IConfigAttributes attributes);
    }
}
