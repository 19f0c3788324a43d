/*
 * Lists host states as single bits, from 1 for Unknown up to 2048 for Sleeping, so a host filter
 * can OR several together, and the Flags attribute makes a combined value print as its member
 * names.
 */
using System;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostManagement
{
    /// <summary>
    /// Single-bit states, so filters can combine them, e.g. Pending | Running = 6.
    /// </summary>
    [DataContract]
    [Flags]
    public enum HostState
    {
        [EnumMember]
        Unknown = 1 << 0,

        [EnumMember]
        Pending = 1 << 1,

        [EnumMember]
        Running = 1 << 2,

        [EnumMember]
        Succeeded = 1 << 3,

        [EnumMember]
        Failed = 1 << 4,

        [EnumMember]
        Canceled = 1 << 5,

        [EnumMember]
        OK = 1 << 6,

        [EnumMember]
        Timeout = 1 << 7,

        [EnumMember]
        Blocked = 1 << 8,

        [EnumMember]
        Unstable = 1 << 9,

        [EnumMember]
        CSUnreachable = 1 << 10,

        /// <summary>
        /// This is the highest bit in use, so all twelve members together give 4095.
        /// </summary>
        [EnumMember]
        Sleeping = 1 << 11,
    }
}
