/*
 * Maps each HostSyncState to an integer, as a data contract for transfer.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostManagement
{
    [DataContract]
    public class HostSyncSummaryState
    {
        [DataMember]
        public IDictionary<HostSyncState, int> Categories { get; set; }
    }
}
