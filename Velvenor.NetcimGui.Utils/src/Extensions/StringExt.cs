/*
 * Appends text, putting the delimiter only after existing text, so "a" plus "b" with "," gives
 * "a,b", while "" plus "b" gives "b".
 */
using System;
using System.Web;

namespace Velvenor.NetcimGui.Utils.Extensions
{
    public static class StringExt
    {
        public static string Append(this string current, string str, string delimeter = null)
        {
            if(!String.IsNullOrEmpty(current) && !String.IsNullOrEmpty(delimeter))
            {
                current += delimeter;
            }

            return current + str;
        }
    }
}
