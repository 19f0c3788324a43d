/*
 * Orderable deployment action property; Name is the sole member, with value 0.
 */
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.DeploymentActionManagement
{
    [DataContract]
    public enum DeploymentActionPropertyName
    {
        [EnumMember]
        Name,
    }
}
