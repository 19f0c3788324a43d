/*
 * Declares write access to host jobs: a bulk insert of whole job objects, one state set on many
 * IDs at once, and a batch of IDs marked as pushed to hosts.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common.HostJobManagement;

namespace Velvenor.NetCim6.DataAccess
{
    public interface IHostJobWriter
    {
        void AddHostJobs(IEnumerable<HostJob> hostJobs);
        void UpdateHostJobStates(IEnumerable<int> ids, HostJobState hostJobState);
        void JobPushedToHost(IEnumerable<int> ids);
    }
}
