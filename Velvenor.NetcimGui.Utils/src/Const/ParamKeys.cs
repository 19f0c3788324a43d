/*
 * Holds the request parameter key string for a search phrase.
 */
using System.Web;

namespace Velvenor.NetcimGui.Utils.Const
{
    public static class ParamKeys
    {
        public const string SearchPhrase = "searchPhrase";
    }
}
