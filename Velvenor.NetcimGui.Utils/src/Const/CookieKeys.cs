/*
 * Holds the cookie key string used for the user language setting.
 */
using System.Web;

namespace Velvenor.NetcimGui.Utils.Const
{
    public static class CookieKeys
    {
        public const string UserLanguage = "user_language";
    }
}
