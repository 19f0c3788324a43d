/*
 * Declares validation for system action operations: get and update by id, add by attributes, and
 * deletion over a collection of ids checked in one call.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common.SystemActionManagement;

namespace Velvenor.NetCim6.Core.SystemActionManagement
{
    internal interface ISystemActionValidation
    {
        void ValidateGetSystemAction(int id);
        void ValidateAddSystemAction(SystemActionAttributes attributes);
        void ValidateUpdateSystemAction(int id, SystemActionAttributes attributes);
        void ValidateDeleteSystemActions(IEnumerable<int> ids);
    }
}
