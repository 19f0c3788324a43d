/*
 * Joins sequence items into one delimited string through StringExt.Append, and tests sequences for
 * null or no items.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Velvenor.NetcimGui.Utils.Extensions
{
    public static class EnumerableExt
    {
        /// <summary>
        /// Calls ToString on each item, so items must not be null; for example 1, 2, 3 with ", "
        /// give "1, 2, 3", and a null or empty sequence gives an empty string.
        /// </summary>
        public static string ToString<T>(this IEnumerable<T> current, string delimeter)
        {
            var str = string.Empty;
            if (current == null || !current.Any())
            {
                return str;
            }

            foreach (var item in current)
            {
                str = str.Append(item.ToString(), delimeter);
            }

            return str;
        }

        /// <summary>
        /// Each item goes through string.Format first, so format "[{0}]" with ", " turns a, b into
        /// "[a], [b]".
        /// </summary>
        public static string ToString<T>(this IEnumerable<T> current, string format, string delimeter)
        {
            var str = string.Empty;
            if (current == null || !current.Any())
            {
                return str;
            }

            foreach (var item in current)
            {
                str = str.Append(string.Format(format, item), delimeter);
            }

            return str;
        }

        public static bool IsEmpty<T>(this IEnumerable<T> current)
        {
            return current == null || !current.Any();
        }
    }
}
