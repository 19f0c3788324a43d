/*
 * Declares read access to virtual operating systems: a filtered, ordered and paged listing, a
 * fetch by ID, existence checks for an OS or a version ID, and a name check.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.VirtualOSManagement;

namespace Velvenor.NetCim6.DataAccess
{
    public interface IVirtualOSReader
    {
        ListResult<VirtualOS> ListVirtualOperatingSystems(VirtualOSFilter filter = null, IEnumerable<OrderDefinition<VirtualOSPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000);
        VirtualOS GetVirtualOS(int id);
        bool VirtualOSExists(int id);
        bool VirtualOSVersionExists(int id);
        /// <summary>
        /// An ID can be given so that this OS is left out of the name check.
        /// </summary>
        bool VirtualOSNameExists(string name, int? idExclude = null);
    }
}
