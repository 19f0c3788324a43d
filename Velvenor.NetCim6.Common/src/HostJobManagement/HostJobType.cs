/*
 * Flags enum of job kinds: Deployment is 1 and RapidRecovery is 2, so 3 holds both. No member
 * equals 0.
 */
using System;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostJobManagement
{
    [DataContract]
    [Flags]
    public enum HostJobType
    {
        [EnumMember]
        Deployment = 1 << 0,

        [EnumMember]
        RapidRecovery = 1 << 1,
    }
}
