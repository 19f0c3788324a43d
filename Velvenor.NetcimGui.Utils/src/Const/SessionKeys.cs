/*
 * Holds the session key string under which the user entry is stored.
 */
using System.Web;

namespace Velvenor.NetcimGui.Utils.Const
{
    public static class SessionKeys
    {
        public const string User = "user";
    }
}
