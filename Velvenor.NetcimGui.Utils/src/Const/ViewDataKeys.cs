/*
 * Holds the ViewData key string for a dirty flag.
 */
using System.Web;

namespace Velvenor.NetcimGui.Utils.Const
{
    public class ViewDataKeys
    {
        public const string IsDirty = "isdirty";
    }
}
