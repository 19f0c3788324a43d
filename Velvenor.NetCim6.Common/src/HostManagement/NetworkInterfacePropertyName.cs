/*
 * Network interface property names as data contract values: Name 0, Description 1, ID 2.
 */
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostManagement
{
    [DataContract]
    public enum NetworkInterfacePropertyName
    {
        [EnumMember]
        Name,

        [EnumMember]
        Description,

        [EnumMember]
        ID,
    }
}
