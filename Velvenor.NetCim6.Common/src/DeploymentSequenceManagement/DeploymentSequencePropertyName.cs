/*
 * Properties that deployment sequence lists can be ordered by: Name (0) and ID (1).
 */
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.DeploymentSequenceManagement
{
    [DataContract]
    public enum DeploymentSequencePropertyName
    {
        [EnumMember]
        Name,

        [EnumMember]
        ID,
    }
}
