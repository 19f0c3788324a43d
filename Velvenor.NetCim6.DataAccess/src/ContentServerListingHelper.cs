/*
 * Builds query text for listing content servers: an ordering clause from property and sort order
 * pairs, and a condition string from a ContentServerFilter. One shared instance is created on
 * first use of Instance. Condition building overrides the ListingHelper hook and passes its
 * collected conditions to the base CreateCondition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.ContentServerManagement;

namespace Velvenor.NetCim6.DataAccess
{
    internal class ContentServerListingHelper : ListingHelper
    {
        /// <summary>
        /// Stays null until Instance is first read; afterwards every caller gets this same object.
        /// </summary>
        static ContentServerListingHelper instance = null;

        ContentServerListingHelper() { }

        public static ContentServerListingHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ContentServerListingHelper();
                }
                return instance;
            }
        }

        /// <summary>
        /// Each definition becomes "PropertyName SortOrder", joined by commas. For example, Name
        /// Descending then ID Ascending gives "Name Descending,ID Ascending". A null or empty
        /// sequence yields "ID Ascending".
        /// </summary>
        public string CreateOrderingString(IEnumerable<OrderDefinition<ContentServerPropertyName>> orderDefinitions)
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
            // Only the definition loop leaves a trailing comma, which is trimmed here.
            return orderingString.ToString().TrimEnd(',');
        }

        protected override string DoCreateConditionString(AbstractFilter filter)
        {
            // A null filter or any other filter type yields a null condition string.
            var contentServerFilter = filter as ContentServerFilter;
            if (contentServerFilter == null)
            {
                return null;
            }

            var conditionList = new List<AbstractCondition>();

            if (contentServerFilter.HostGroupID != null)
            {
                // The single host group ID is wrapped in a one-element array to fit the collection
                // condition.
                var condition = new NumericCollectionCondition("ContentServerAssignment.HostGroupID", new[] { contentServerFilter.HostGroupID.Value });
                conditionList.Add(condition);
            }
            if (contentServerFilter.InternalName != null)
            {
                var condition = new StringContainsCondition("ContentServer.InternalName", contentServerFilter.InternalName);
                conditionList.Add(condition);
            }
            if (contentServerFilter.PackageDistributionState != null)
            {
                // Each flag GetUniqueFlags returns is cast to Int32, so a row matches if its state
                // equals any one of them.
                var flagList = contentServerFilter.PackageDistributionState.Value.GetUniqueFlags();
                var condition = new NumericCollectionCondition("ContentServer.PackageDistributionState", flagList.Cast<Int32>().ToArray());
                conditionList.Add(condition);
            }
            // Filter properties left null add nothing, so this list may be empty.
            return CreateCondition(conditionList);
        }
    }
}
