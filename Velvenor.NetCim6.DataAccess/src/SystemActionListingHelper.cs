/*
 * Builds query text for listing system actions. CreateOrderingString turns ordering definitions
 * into a comma-separated clause. DoCreateConditionString turns a SystemActionFilter into
 * conditions on unqualified column names for the base CreateCondition. A single instance, created
 * on first access through Instance, serves all callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.SystemActionManagement;

namespace Velvenor.NetCim6.DataAccess
{
    internal class SystemActionListingHelper : ListingHelper
    {
        /// <summary>
        /// Null until the Instance getter first creates the object.
        /// </summary>
        static SystemActionListingHelper instance = null;

        SystemActionListingHelper() { }

        public static SystemActionListingHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SystemActionListingHelper();
                }
                return instance;
            }
        }

        /// <summary>
        /// Definitions are written as "PropertyName SortOrder" and separated by commas. For
        /// example, ID Descending plus Name Ascending becomes "ID Descending,Name Ascending". A
        /// null or empty input gives "ID Ascending".
        /// </summary>
        public string CreateOrderingString(IEnumerable<OrderDefinition<SystemActionPropertyName>> orderDefinitions)
        {
            var orderingString = new StringBuilder();
            if (orderDefinitions != null && orderDefinitions.Any())
            {
                foreach (var orderDefinition in orderDefinitions)
                {
                    orderingString.Append(orderDefinition.PropertyName.ToString());
                    orderingString.Append(" ");
                    orderingString.Append(orderDefinition.SortOrder.ToString());
                    orderingString.Append(",");
                }
            }
            else
            {
                orderingString.Append("ID");
                orderingString.Append(" ");
                orderingString.Append(SortOrder.Ascending.ToString());
            }
            // Drops the separator left after the last definition.
            return orderingString.ToString().TrimEnd(',');
        }

        protected override string DoCreateConditionString(AbstractFilter filter)
        {
            // If the filter is not a SystemActionFilter, no condition string is produced and null
            // is returned.
            var systemActionFilter = filter as SystemActionFilter;
            if (systemActionFilter == null)
            {
                return null;
            }

            var conditionList = new List<AbstractCondition>();

            if (systemActionFilter.ID != null)
            {
                var condition = new NumericCollectionCondition("ID", new[] { systemActionFilter.ID.Value });
                conditionList.Add(condition);
            }
            if (systemActionFilter.Name != null)
            {
                var condition = new StringContainsCondition("Name", systemActionFilter.Name);
                conditionList.Add(condition);
            }
            if (systemActionFilter.PackageID != null)
            {
                // PackageID is treated as text and matched by substring, unlike ID, which is
                // matched exactly.
                var condition = new StringContainsCondition("PackageID", systemActionFilter.PackageID);
                conditionList.Add(condition);
            }
            if (systemActionFilter.PackageDistributionState != null)
            {
                // Each flag GetUniqueFlags returns becomes an Int32 entry, and any one of them
                // satisfies the condition.
                var flagList = systemActionFilter.PackageDistributionState.Value.GetUniqueFlags();
                var condition = new NumericCollectionCondition("PackageDistributionState", flagList.Cast<Int32>().ToArray());
                conditionList.Add(condition);
            }
            // An unset filter contributes an empty list here.
            return CreateCondition(conditionList);
        }
    }
}
