using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Velvenor.NetCim6.DataAccess
{
    internal class StringCollectionCondition : AbstractCondition
    {
        private readonly string propertyName;
        private readonly List<string> values;

        public StringCollectionCondition(string propertyName, params string[] values)
        {
            if (String.IsNullOrEmpty(propertyName)) throw new ArgumentNullException("propertyName");
            if (values == null) throw new ArgumentNullException("values");
            if (values.Length == 0) throw new ArgumentException("At least one entry required");

            this.propertyName = propertyName;
            this.values = new List<string>(values);
        }

        public override string ToConditionString()
        {
            var sb = new StringBuilder();

            sb.Append("(");

            for (int i = 0; i < values.Count - 1; i++)
            {
                sb.Append(propertyName + "=\"" + EscapeQuotes(values.ElementAt(i)) + "\"");
                sb.Append(" or ");
            }

            sb.Append(propertyName + "=\"" + EscapeQuotes(values.Last()) + "\"");

            sb.Append(")");

            return sb.ToString();
        }

        private static string EscapeQuotes(string value)
        {
            return value == null ? null : value.Replace("\"", "\"\"");
        }
    }
}
