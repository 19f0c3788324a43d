using Velvenor.NetCim6.Common;
using System.Web;

namespace Velvenor.NetcimGui.Utils.Extensions
{
    public static class SortDirectionExt
    {
        /// <summary>
        /// Anything other than Ascending maps to Descending.
        /// </summary>
        public static SortOrder ToSortOrder(this System.Web.Helpers.SortDirection current)
        {
            return current == System.Web.Helpers.SortDirection.Ascending ? SortOrder.Ascending : SortOrder.Descending;
        }

        public static System.Web.Helpers.SortDirection Inverse(this System.Web.Helpers.SortDirection current)
        {
            return current == System.Web.Helpers.SortDirection.Ascending ? System.Web.Helpers.SortDirection.Descending : System.Web.Helpers.SortDirection.Ascending;
        }
    }
}
