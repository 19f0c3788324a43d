/*
 * Marks an imported host as New (0) or Existing (1); the default value is New.
 */
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostManagement
{
    [DataContract]
    public enum ImportHostState
    {
        [EnumMember]
        New,

        [EnumMember]
        Existing,
    }
}
