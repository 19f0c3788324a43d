/*
 * Builds query text for listing deployment actions. CreateOrderingString turns ordering
 * definitions into a comma-separated clause. DoCreateConditionString turns a
 * DeploymentActionFilter into conditions on Action and ActionAssignment columns, which the base
 * CreateCondition combines. Both members are reached through one lazily created shared instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.DeploymentActionManagement;

namespace Velvenor.NetCim6.DataAccess
{
    internal class DeploymentActionListingHelper : ListingHelper
    {
        #region Statics

        /// <summary>
        /// Set by the first Instance read and reused by every later one.
        /// </summary>
        static DeploymentActionListingHelper instance = null;

        /// <summary>
        /// Private, so objects are only obtained through Instance.
        /// </summary>
        DeploymentActionListingHelper() { }

        public static DeploymentActionListingHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DeploymentActionListingHelper();
                }
                return instance;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each definition adds "PropertyName SortOrder,". For example, a single Name Descending
        /// definition gives "Name Descending". With no definitions, ordering falls back to "ID
        /// Ascending".
        /// </summary>
        public string CreateOrderingString(IEnumerable<OrderDefinition<DeploymentActionPropertyName>> orderDefinitions)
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
            // The fallback branch adds no comma, so the trim only affects the loop's output.
            return orderingString.ToString().TrimEnd(',');
        }

        protected override string DoCreateConditionString(AbstractFilter filter)
        {
            // Returns null rather than throwing when the filter is absent or of another type.
            var deploymentActionFilter = filter as DeploymentActionFilter;
            if (deploymentActionFilter == null)
            {
                return null;
            }

            var conditionList = new List<AbstractCondition>();

            if (deploymentActionFilter.ID != null)
            {
                // Exact match on one action ID, expressed as a one-element numeric collection.
                var condition = new NumericCollectionCondition("Action.ID", new[] { deploymentActionFilter.ID.Value });
                conditionList.Add(condition);
            }
            if (deploymentActionFilter.Name != null)
            {
                // Name matches by substring, not equality.
                var condition = new StringContainsCondition("Action.Name", deploymentActionFilter.Name);
                conditionList.Add(condition);
            }
            if (deploymentActionFilter.DeploymentSequenceID != null)
            {
                // Filtering by sequence goes through the assignment table rather than the action
                // itself.
                var condition = new NumericCollectionCondition("ActionAssignment.DeploymentSequenceID", new[] { deploymentActionFilter.DeploymentSequenceID.Value });
                conditionList.Add(condition);
            }
            if (deploymentActionFilter.PackageDistributionState != null)
            {
                // The combined state value is split by GetUniqueFlags, and each part is cast to
                // Int32 and accepted as an alternative.
                var flagList = deploymentActionFilter.PackageDistributionState.Value.GetUniqueFlags();
                var condition = new NumericCollectionCondition("Action.PackageDistributionState", flagList.Cast<Int32>().ToArray());
                conditionList.Add(condition);
            }
            // Only the conditions for non-null filter properties reach the base class.
            return CreateCondition(conditionList);
        }

        #endregion
    }
}
