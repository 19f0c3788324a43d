/*
 * Declares write access to hosts: add one host and get its int ID, update one by ID, delete many
 * or reset their config-changed flag, and update one host's state.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common.HostManagement;

namespace Velvenor.NetCim6.DataAccess
{
    public interface IHostWriter
    {
        int AddHost(IHostAttributes attributes);
        bool UpdateHost(int id, IHostAttributes attributes);
        void DeleteHosts(IEnumerable<int> ids);
        void ResetConfigChangedFlag(IEnumerable<int> ids);
        void UpdateHostState(int hostID);
    }
}
