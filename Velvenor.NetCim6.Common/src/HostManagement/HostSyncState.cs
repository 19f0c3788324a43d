/*
 * Sync values NotSynchronized 0 and Synchronized 1; the enum is not marked Flags, and its default
 * value is NotSynchronized.
 */
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostManagement
{
    [DataContract]
    public enum HostSyncState
    {
        [EnumMember]
        NotSynchronized = 0,

        [EnumMember]
        Synchronized = 1 << 0,
    }
}
