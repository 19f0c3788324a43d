using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostRuntimeManagement
{
    /// <summary>
    /// Coarse job status given to polling clients.
    /// </summary>
    [DataContract]
    public enum JobStatus
    {
        [EnumMember]
        NoJob,

        [EnumMember]
        PendingJob,

        [EnumMember]
        RunningJob,
    }
}
