/*
 * Names the properties a content server list can be ordered by; InternalName is the only one.
 */
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.ContentServerManagement
{
    [DataContract]
    public enum ContentServerPropertyName
    {
        [EnumMember]
        InternalName,
    }
}
