/*
 * Returns the member name from a lambda such as () => model.Name; other body kinds fail the cast.
 */
using System;
using System.Linq.Expressions;
using System.Web;

namespace Velvenor.NetcimGui.Utils.Helpers
{
    public static class PropertyHelper
    {
        public static string GetName<T>(Expression<Func<T>> exp)
        {
            return ((MemberExpression)exp.Body).Member.Name;
        }
    }
}
