/*
 * Declares read access to host jobs: a filtered, ordered and paged listing, a fetch by ID, and
 * existence and state checks for single or batched IDs.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostJobManagement;

namespace Velvenor.NetCim6.DataAccess
{
    public interface IHostJobReader
    {
        ListResult<HostJob> ListHostJobs(HostJobFilter filter = null, IEnumerable<OrderDefinition<HostJobPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000);
        HostJob GetHostJob(int id);
        bool HostJobExists(int id);
        bool HostJobsExist(IEnumerable<int> ids, out ICollection<int> unknownHostJobIDs);
        /// <summary>
        /// The allowed states are passed as a set, and the offending IDs come back through the out
        /// collection next to the boolean result.
        /// </summary>
        bool HostJobsAreInStates(IEnumerable<int> ids, IEnumerable<HostJobState> validStates, out ICollection<int> hostJobsWithInvalidStates);
    }
}
