/*
 * Maps the WebForms SortDirection to the backend SortOrder, and flips a SortDirection; each method
 * is a single comparison against Ascending.
 */
using Velvenor.NetCim6.Common;
using System.Web;

namespace Velvenor.NetcimGui.Utils.Extensions
{
    public static class SortDirectionExt
    {
        /// <summary>
        /// Anything other than Ascending maps to Descending.
        /// </summary>
        public static SortOrder ToSortOrder(this System.Web.UI.WebControls.SortDirection current)
        {
            return current == System.Web.UI.WebControls.SortDirection.Ascending ? SortOrder.Ascending : SortOrder.Descending;
        }

        /// <summary>
        /// Any value other than Ascending becomes Ascending, so applying Inverse twice gives back
        /// the starting direction.
        /// </summary>
        public static System.Web.UI.WebControls.SortDirection Inverse(this System.Web.UI.WebControls.SortDirection current)
        {
            return current == System.Web.UI.WebControls.SortDirection.Ascending ? System.Web.UI.WebControls.SortDirection.Descending : System.Web.UI.WebControls.SortDirection.Ascending;
        }
    }
}
