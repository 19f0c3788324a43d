/*
 * Fixes the page size used for paged lists at twelve items.
 */
using System.Web;

namespace Velvenor.NetcimGui.Utils.Const
{
    public static class Paging
    {
        public const int PageSize = 12;
    }
}
