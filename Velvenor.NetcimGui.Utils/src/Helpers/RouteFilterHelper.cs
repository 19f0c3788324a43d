/*
 * Flattens an object's public properties into route values by reflection, skipping null values and
 * expanding collections into indexed keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Routing;

namespace Velvenor.NetcimGui.Utils.Helpers
{
    public static class RouteFilterHelper
    {
        public static RouteValueDictionary BuildUrlParams(object values)
        {
            var paramsUrl = new RouteValueDictionary();
            // Null input yields an empty dictionary rather than an error.
            if (values == null)
            {
                return paramsUrl;
            }

            var properties = values.GetType().GetProperties().Select(p => p.Name).ToArray();
            foreach (var property in properties)
            {
                var value = values.GetType().GetProperty(property).GetValue(values, null);
                if (value != null)
                {
                    // Strings are IEnumerable of char, so they are excluded here to stay single
                    // values; other collections become indexed keys, e.g. Ids = {5, 7} gives
                    // Ids[0] = 5 and Ids[1] = 7, and an empty collection adds no key at all.
                    if (!(value is string) && value is IEnumerable)
                    {
                        var list = value as IEnumerable;
                        var i = 0;
                        foreach (var item in list)
                        {
                            paramsUrl.Add(String.Format("{0}[{1}]", property, i), item);
                            i++;
                        }
                    }
                    else
                    {
                        paramsUrl.Add(property, value);
                    }
                }
            }

            return paramsUrl;
        }
    }
}
