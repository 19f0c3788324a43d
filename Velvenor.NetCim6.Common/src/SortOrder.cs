/*
 * Ascending is 0, so an unset SortOrder means Ascending; Descending is 1.
 */
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common
{
    [DataContract]
    public enum SortOrder
    {
        [EnumMember]
        Ascending,

        [EnumMember]
        Descending,
    }
}
