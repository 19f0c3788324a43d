/*
 * Properties that host lists can be ordered by. Values follow declaration order from Name 0 to ID
 * 6, so inserting a member shifts the values of every member after it.
 */
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostManagement
{
    [DataContract]
    public enum HostPropertyName
    {
        [EnumMember]
        Name,

        [EnumMember]
        MacAddress,

        [EnumMember]
        BiosGuid,

        [EnumMember]
        HostGroupID,

        [EnumMember]
        HardwareTypeID,

        [EnumMember]
        ConfigChanged,

        [EnumMember]
        ID,
    }
}
