using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.ConfigManagement
{
    /// <summary>
    /// Names the properties a list call can be sorted on; the names are entity properties.
    /// </summary>
    [DataContract]
    public enum ConfigEntryPropertyName
    {
        [EnumMember]
        ID,

        [EnumMember]
        Name,
    }
}
