/*
 * Variable kinds Text (0), Bool (1) and Option (2). The enum is not marked Flags, so a value holds
 * exactly one kind.
 */
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.DeploymentSequenceManagement
{
    [DataContract]
    public enum VariableType
    {
        [EnumMember]
        Text,

        [EnumMember]
        Bool,

        [EnumMember]
        Option,
    }
}
