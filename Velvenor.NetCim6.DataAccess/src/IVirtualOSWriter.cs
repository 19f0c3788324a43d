/*
 * Declares write access to virtual operating systems, each tied to a package ID that is passed in
 * on add and handed back through an out parameter on update and delete.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common.VirtualOSManagement;

namespace Velvenor.NetCim6.DataAccess
{
    public interface IVirtualOSWriter
    {
        int AddVirtualOS(VirtualOSAttributes attributes, string packageID);
        /// <summary>
        /// The versions are passed together with the OS attributes, and the nullable
        /// overrideVersionFrom may be left null.
        /// </summary>
        bool UpdateVirtualOS(int id, VirtualOSAttributes attributes, IEnumerable<VirtualOSVersionAttributes> versions, int? overrideVersionFrom, out string packageID);
        void DeleteVirtualOS(int id, out string packageID);
    }
}
