/*
 * Declares write access to system actions: adding one ties it to a package ID and returns an int
 * ID, an update works by ID, and a batch delete hands back a list of package IDs.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common.SystemActionManagement;

namespace Velvenor.NetCim6.DataAccess
{
    public interface ISystemActionWriter
    {
        int AddSystemAction(ISystemActionAttributes attributes, string packageID);
        bool UpdateSystemAction(int id, ISystemActionAttributes attributes);
        void DeleteSystemActions(IEnumerable<int> ids, out List<string> packageIDs);
    }
}
