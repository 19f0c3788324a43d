/*
 * Flags enum of host group states, one bit each from Unknown (1) to Sleeping (128), so states can
 * be combined; Failed | Blocked is 4 + 32 = 36. No member has the value 0.
 */
using System;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostGroupManagement
{
    [Flags]
    [DataContract]
    public enum HostGroupState
    {
        [EnumMember]
        Unknown = 1 << 0,

        [EnumMember]
        InProgress = 1 << 1,

        [EnumMember]
        Failed = 1 << 2,

        [EnumMember]
        Succeeded = 1 << 3,

        [EnumMember]
        Stable = 1 << 4,

        [EnumMember]
        Blocked = 1 << 5,

        [EnumMember]
        Unstable = 1 << 6,

        [EnumMember]
        Sleeping = 1 << 7,
    }
}
