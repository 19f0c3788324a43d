/*
 * Orderable host group property; Name is the sole member, with value 0.
 */
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostGroupManagement
{
    [DataContract]
    public enum HostGroupPropertyName
    {
        [EnumMember]
        Name,
    }
}
