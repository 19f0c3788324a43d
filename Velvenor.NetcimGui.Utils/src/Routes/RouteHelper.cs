/*
 * Adds values to a route dictionary only when there is something to add: a null dictionary, null
 * object, null or empty string, nullable without a value or empty sequence is skipped silently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Routing;

namespace Velvenor.NetcimGui.Utils.Routes
{
    public static class RouteHelper
    {
        public static void AddkeyValue(this RouteValueDictionary dictionary, string key, object value)
        {
            if (dictionary == null || value == null)
            {
                return;
            }

            dictionary.Add(key, value);
        }

        /// <summary>
        /// A string argument picks this overload over the object and IEnumerable&lt;char&gt; ones,
        /// so text stays one value and an empty string is dropped.
        /// </summary>
        public static void AddkeyValue(this RouteValueDictionary dictionary, string key, string value)
        {
            if (dictionary == null || String.IsNullOrEmpty(value))
            {
                return;
            }

            dictionary.Add(key, value);
        }

        public static void AddkeyValue<T>(this RouteValueDictionary dictionary, string key, T? value) where T : struct
        {
            if (dictionary == null || !value.HasValue)
            {
                return;
            }

            dictionary.Add(key, value.Value);
        }

        /// <summary>
        /// Each item gets its own indexed key, e.g. key "ids" with 3 and 8 gives ids[0] = 3 and
        /// ids[1] = 8; a key already present makes Add throw.
        /// </summary>
        public static void AddkeyValue<T>(this RouteValueDictionary dictionary, string key, IEnumerable<T> value)
        {
            if (dictionary == null || value == null || !value.Any())
            {
                return;
            }

            var list = value.ToList();
            for (var i = 0; i < list.Count; i++)
            {
                dictionary.Add(String.Format("{0}[{1}]", key, i), list[i]);
            }
        }
    }
}
