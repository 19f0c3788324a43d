/*
 * Declares write access to host groups: adding one from an attribute set yields an int ID, while
 * update, delete and the state update each work on one ID.
 */
using Velvenor.NetCim6.Common.HostGroupManagement;

namespace Velvenor.NetCim6.DataAccess
{
    public interface IHostGroupWriter
    {
        int AddHostGroup(IHostGroupAttributes attributes);
        bool UpdateHostGroup(int id, IHostGroupAttributes attributes);
        void DeleteHostGroup(int id);
        void UpdateHostGroupState(int hostGroupID);
    }
}
