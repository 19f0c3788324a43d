/*
 * Flags architectures: None 0, x86 1, x64 2, so a value of 3 stands for both.
 */
using System;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common
{
    [DataContract]
    [Flags]
    public enum OSArchitecture
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        x86 = 1 << 0,

        [EnumMember]
        x64 = 1 << 1,
    }
}
