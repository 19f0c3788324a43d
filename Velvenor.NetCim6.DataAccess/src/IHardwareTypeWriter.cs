/*
 * Declares the changes to hardware types: add from attributes, update one by ID with attributes,
 * and delete a set of IDs.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common.HardwareTypeManagement;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Write contract for hardware types.
    /// </summary>
    public interface IHardwareTypeWriter
    {
        int AddHardwareType(IHardwareTypeAttributes attributes);
        bool UpdateHardwareType(int id, IHardwareTypeAttributes attributes);
        void DeleteHardwareTypes(IEnumerable<int> ids);
    }
}
