using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Velvenor.NetCim6.DataAccess
{
    internal class NumericCollectionCondition : AbstractCondition
    {
        private readonly string propertyName;
        private readonly List<int> values;

        public NumericCollectionCondition(string propertyName, params int[] values)
        {
            if (String.IsNullOrEmpty(propertyName)) throw new ArgumentNullException("propertyName");
            if (values == null) throw new ArgumentNullException("values");
            if (values.Length == 0) throw new ArgumentException("At least one entry required");

            this.propertyName = propertyName;
            this.values = new List<int>(values);
        }

        public override string ToConditionString()
        {
            var sb = new StringBuilder();

            sb.Append("(");

            for (int i = 0; i < values.Count - 1; i++)
            {
                sb.Append(propertyName + "=" + values.ElementAt(i).ToString());
                sb.Append(" or ");
            }

            sb.Append(propertyName + "=" + values.Last().ToString());

            sb.Append(")");

            return sb.ToString();
        }
    }
}
