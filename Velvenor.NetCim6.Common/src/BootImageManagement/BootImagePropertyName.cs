using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.BootImageManagement
{
    /// <summary>
    /// Names the properties a list call can be sorted on; the names are entity properties.
    /// </summary>
    [DataContract]
    public enum BootImagePropertyName
    {
        [EnumMember]
        ID,

        [EnumMember]
        Name,
    }
}
