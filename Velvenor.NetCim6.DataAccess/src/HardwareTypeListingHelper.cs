/*
 * Turns a hardware type listing request into an ordering string and a condition string. Ordering
 * follows the given definitions or defaults to ID ascending, and the only filter condition is a
 * contains match on Name. The helper is reached through the lazily created Instance property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HardwareTypeManagement;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// HardwareType ListingService utility
    /// </summary>
    internal class HardwareTypeListingHelper : ListingHelper
    {
        private HardwareTypeListingHelper()
        {
        }

        private static HardwareTypeListingHelper instance;

        /// <summary>
        /// Creates the helper on the first read and returns that same object on every later read.
        /// </summary>
        public static HardwareTypeListingHelper Instance
        {
            get 
            {
                if (instance == null)
                {
                    instance = new HardwareTypeListingHelper();
                }
                return instance;
            }
        }

        /// <summary>
        /// Constructs the ordering string for the orderColumns procedure parameter
        /// </summary>
        public string CreateOrderingString(IEnumerable<OrderDefinition<HardwareTypePropertyName>> orderDefinitions)
        {
            StringBuilder orderByString = new StringBuilder();

            // With definitions (Name, Descending), the loop builds "Name Descending,", and the
            // trailing comma is removed at the end.
            if (orderDefinitions != null && orderDefinitions.Any())
            {
                foreach (OrderDefinition<HardwareTypePropertyName> orderDefinition in orderDefinitions)
                {
                    orderByString.Append(orderDefinition.PropertyName.ToString());
                    orderByString.Append(" ");
                    orderByString.Append(orderDefinition.SortOrder.ToString());
                    orderByString.Append(",");
                }
            }
            else
            {
                // A null or empty definition sequence gives "ID Ascending".
                orderByString.Append(HardwareTypePropertyName.ID.ToString());
                orderByString.Append(" ");
                orderByString.Append(SortOrder.Ascending);
            }
            return orderByString.ToString().TrimEnd(',');
        }

        /// <summary>
        /// Constructs the condition string from the values set on a HardwareTypeFilter
        /// </summary>
        protected override string DoCreateConditionString(AbstractFilter filter)
        {
            // A null filter or one of another type returns null instead of a condition string.
            HardwareTypeFilter hardwareTypeFilter = filter as HardwareTypeFilter;

            if (hardwareTypeFilter == null)
            {
                return null;
            }

            List<AbstractCondition> conditions = new List<AbstractCondition>();

            // Only a non-null Name adds a condition. Without one, an empty list is passed on to
            // CreateCondition.
            if (hardwareTypeFilter.Name != null)
            {
                StringContainsCondition nameCondition = new StringContainsCondition("Name", hardwareTypeFilter.Name);

                conditions.Add(nameCondition);
            }

            return CreateCondition(conditions);
        }
        
    }
}
