/*
 * Holds a fixed placeholder string for password fields, kept apart from any real value.
 */
using System.Web;

namespace Velvenor.NetcimGui.Utils.Const
{
    public static class Password
    {
        public const string DefaultText = "<Secured password>";
    }
}
