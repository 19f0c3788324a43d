/*
 * Progress values Pending 0, Running 1 and Completed 2. An unset field of this type reads as
 * Pending.
 */
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostManagement
{
    [DataContract]
    public enum ImportHostActionState
    {
        [EnumMember]
        Pending,

        [EnumMember]
        Running,

        [EnumMember]
        Completed,
    }
}
