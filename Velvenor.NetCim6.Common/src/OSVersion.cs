/*
 * Flags set of Windows versions, one bit each from Win7 (1) to Win10Srv (128), each with a display
 * label. Combining bits selects several versions; for example, Win7 | Win10 is 1 + 8 = 9. No
 * member equals 0, so the empty set has no name.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common
{
    [DataContract]
    [Flags]
    public enum OSVersion
    {
        [DisplayName("Windows 7")]
        [EnumMember]
        Win7 = 1 << 0,

        [DisplayName("Windows 8")]
        [EnumMember]
        Win8 = 1 << 1,

        [DisplayName("Windows 8.1")]
        [EnumMember]
        Win81 = 1 << 2,

        [DisplayName("Windows 10")]
        [EnumMember]
        Win10 = 1 << 3,

        [DisplayName("Windows Server 2008 R2")]
        [EnumMember]
        Win2008R2 = 1 << 4,

        [DisplayName("Windows Server 2012")]
        [EnumMember]
        Win2012 = 1 << 5,

        [DisplayName("Windows Server 2012 R2")]
        [EnumMember]
        Win2012R2 = 1 << 6,

        [DisplayName("Windows Server 10")]
        [EnumMember]
        Win10Srv = 1 << 7,
    }
}
