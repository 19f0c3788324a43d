/*
 * Declares validation for reading and updating configuration entries by id; no add or delete is
 * declared.
 */
using Velvenor.NetCim6.Common.ConfigManagement;

namespace Velvenor.NetCim6.Core
{
    internal interface IConfigValidation
    {
        void ValidateGetConfigEntry(int id);
        void ValidateUpdateConfigEntry(int id, ConfigAttributes attributes);
    }
}
