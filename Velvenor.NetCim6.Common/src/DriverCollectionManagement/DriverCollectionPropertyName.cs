using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.DriverCollectionManagement
{
    /// <summary>
    /// Names the properties a list call can be sorted on; the names are entity properties.
    /// </summary>
    [DataContract]
    public enum DriverCollectionPropertyName
    {
        [EnumMember]
        ID,

        [EnumMember]
        Name,

        [EnumMember]
        OSVersion,

        [EnumMember]
        OSArchitecture,
    }
}
