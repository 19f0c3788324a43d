/*
 * Turns host group listing requests into query fragments. CreateOrderingString renders order
 * definitions as comma-separated "property direction" pairs. The DoCreateConditionString override
 * builds one condition for each filter field that is set and hands the list to the inherited
 * CreateCondition. Both are reached through the lazily created Instance, and neither keeps state
 * between calls.
 */
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostGroupManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Velvenor.NetCim6.DataAccess
{
    internal class HostGroupListingHelper : ListingHelper
    {
        private static HostGroupListingHelper instance;

        private HostGroupListingHelper()
        {
        }

        public static HostGroupListingHelper Instance
        {
            get
            {
                // Created on first access, and every later call returns that same object; the
                // private constructor leaves this as the only way to get one.
                if (instance == null)
                {
                    instance = new HostGroupListingHelper();
                }

                return instance;
            }
        }

        /// <summary>
        /// Each definition becomes its property name, a space and its sort order, and pairs are
        /// joined by commas, so definitions P Ascending then Q Descending give "P Ascending,Q
        /// Descending". A null or empty sequence falls back to ID followed by the text of
        /// SortOrder.Descending.
        /// </summary>
        public string CreateOrderingString(IEnumerable<OrderDefinition<HostGroupPropertyName>> orderDefinitions)
        {
            StringBuilder orderString = new StringBuilder();

            if (orderDefinitions != null && orderDefinitions.Any())
            {
                foreach (OrderDefinition<HostGroupPropertyName> orderDefinition in orderDefinitions)
                {
                    orderString.Append(orderDefinition.PropertyName.ToString());
                    orderString.Append(" ");
                    orderString.Append(orderDefinition.SortOrder.ToString());
                    orderString.Append(",");
                }
            }
            else
            {
                orderString.Append("ID");
                orderString.Append(" ");
                orderString.Append(SortOrder.Descending.ToString());
            }

            // The loop puts a comma after every pair, so the last one is trimmed here; the default
            // branch adds no comma and passes through unchanged.
            return orderString.ToString().TrimEnd(',');
        }


        protected override string DoCreateConditionString(AbstractFilter filter)
        {
            // Any filter that is not a HostGroupFilter, including null, yields null rather than an
            // empty condition.
            HostGroupFilter localFilter = filter as HostGroupFilter;
            if (localFilter == null)
            {
                return null;
            }

            List<AbstractCondition> conditions = new List<AbstractCondition>();

            if (localFilter.Name != null)
            {
                StringContainsCondition nameCondition
                    = new StringContainsCondition("HostGroup.Name", localFilter.Name);
                conditions.Add(nameCondition);
            }

            if (localFilter.DeploymentSequenceID != null)
            {
                // The single ID is wrapped in a one-element array because
                // NumericCollectionCondition takes a collection of values.
                NumericCollectionCondition deploymentSequenceIDCondition
                    = new NumericCollectionCondition("DeploymentSequenceAssignment.DeploymentSequenceID",
                    new[] { localFilter.DeploymentSequenceID.Value });
                conditions.Add(deploymentSequenceIDCondition);
            }

            if (localFilter.ContentServerID != null)
            {
                NumericCollectionCondition contentServerIDCondition
                    = new NumericCollectionCondition("ContentServerAssignment.ContentServerID",
                    new[] { localFilter.ContentServerID.Value });
                conditions.Add(contentServerIDCondition);
            }

            if (localFilter.HostGroupState.HasValue)
            {
                // The state value is expanded by GetUniqueFlags and each element is cast to int,
                // giving the set of numbers the column is matched against; Cast<int> requires the
                // enum's underlying type to be int.
                List<HostGroupState> hostGroupStateFlags
                            = localFilter.HostGroupState.Value.GetUniqueFlags();
                NumericCollectionCondition hostGroupStateCondition = new NumericCollectionCondition("HostGroup.State",
                                hostGroupStateFlags.Cast<int>().ToArray());

                conditions.Add(hostGroupStateCondition);
            }

            // Fields left null add nothing, so an all-null filter passes an empty list.
            return CreateCondition(conditions);
        }

    }
}
