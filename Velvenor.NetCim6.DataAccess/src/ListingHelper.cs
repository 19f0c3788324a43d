using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;
using Velvenor.NetCim6.Common;

namespace Velvenor.NetCim6.DataAccess
{
    internal abstract class ListingHelper
    {
        public string CreateConditionString(AbstractFilter filter)
        {
            if (filter == null) return null;

            if (!filter.IsValid) return null;

            return DoCreateConditionString(filter);
        }

        protected abstract string DoCreateConditionString(AbstractFilter filter);

        protected string CreateCondition(IEnumerable<AbstractCondition> conditions)
        {
            string condition = null;

            if (conditions != null)
            {
                var sb = new StringBuilder();

                if (conditions.Any())
                {
                    for (int i = 0; i < conditions.Count() - 1; i++)
                    {
                        sb.Append(conditions.ElementAt(i).ToConditionString());
                        sb.Append(" and ");
                    }

                    sb.Append(conditions.Last().ToConditionString());
                }

                condition = sb.ToString();
            }

            return condition;
        }
    }
}
