/*
 * Flags enum of host job states, one bit each from Pending (1) to TimedOut (32); values can be
 * combined to match several states, such as Failed | TimedOut = 40.
 */
using System;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostJobManagement
{
    [DataContract]
    [Flags]
    public enum HostJobState
    {
        [EnumMember]
        Pending = 1 << 0,

        [EnumMember]
        Running = 1 << 1,

        [EnumMember]
        Succeeded = 1 << 2,

        [EnumMember]
        Failed = 1 << 3,

        [EnumMember]
        Canceled = 1 << 4,

        [EnumMember]
        TimedOut = 1 << 5,

        /// <summary>
        /// Alias that shares Canceled's value 16, so both spellings compare equal; only Canceled is
        /// marked EnumMember.
        /// </summary>
        Cancelled = Canceled,
    }
}
