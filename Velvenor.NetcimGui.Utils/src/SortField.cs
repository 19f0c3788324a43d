/*
 * Lists the fields a list can be sorted by, with Unknown as zero.
 */
using System.Web;

namespace Velvenor.NetcimGui.Utils
{
    public enum SortField
    {
        Unknown,
        Name,
        Time,
        ContentServer,
        EntityName,
    };
}
