/*
 * Properties that host job lists can be ordered by, from Name (0) to CreationTime (6). HostID and
 * HostName let jobs be sorted by their host.
 */
using System;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostJobManagement
{
    [DataContract]
    public enum HostJobPropertyName
    {
        [EnumMember]
        Name,

        [EnumMember]
        Type,

        [EnumMember]
        HostID,

        [EnumMember]
        HostName,

        [EnumMember]
        State,

        [EnumMember]
        AvailableTime,

        [EnumMember]
        CreationTime,
    }
}
