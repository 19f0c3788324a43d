/*
 * Declares validation for hardware type operations; unlike get, add and update, delete takes a
 * collection of ids, so several types are checked in one call.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common.HardwareTypeManagement;

namespace Velvenor.NetCim6.Core.HardwareTypeManagement
{
    internal interface IHardwareTypeValidation
    {
        void ValidateGetHardwareType(int id);
        void ValidateAddHardwareType(HardwareTypeAttributes attributes);
        void ValidateUpdateHardwareType(int id, HardwareTypeAttributes attributes);
        void ValidateDeleteHardwareTypes(IEnumerable<int> ids);
    }
}
