/*
 * Import outcome values None 0, Added 1 and Failed 2. The enum is not marked Flags, so one outcome
 * applies per value.
 */
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostManagement
{
    [DataContract]
    public enum ImportHostAction
    {
        [EnumMember]
        None,

        [EnumMember]
        Added,

        [EnumMember]
        Failed,
    }
}
