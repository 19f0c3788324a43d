/*
 * Unlike the state enums, this is not a flags type, and with no explicit values its members run
 * from 0 to 6 in declaration order.
 */
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostRuntimeManagement
{
    /// <summary>
    /// Coarse job status given to polling clients.
    /// </summary>
    [DataContract]
    public enum JobStatus
    {
        /// <summary>
        /// Being 0, NoJobs is also the type's default value.
        /// </summary>
        [EnumMember]
        NoJobs,

        [EnumMember]
        Pending,

        [EnumMember]
        Running,

        [EnumMember]
        Succeeded,

        [EnumMember]
        Failed,

        [EnumMember]
        Cancel,

        [EnumMember]
        BootImageConfigAvailable,
    }
}
